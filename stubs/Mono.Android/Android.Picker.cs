// Stand-in for the device's file chooser (the app Android starts for a request for content): a
// request for a result with GET_CONTENT, OPEN_DOCUMENT or PICK (also through a chooser) is
// answered with the files in the folder ANDROID_PICK_DIR, the ones the user picks, as file URIs:
// the first in Data, or all in ClipData when the request allows several. With no such files the
// user backed out: the request comes back canceled.
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.App
{
	internal static class Picker
	{
		/// <summary>The result data for the request, or null when nothing is picked.</summary>
		internal static Intent Answer(Intent request)
		{
			if (request.Action == Intent.ActionChooser && request.Extras.Get(Intent.ExtraIntent) is Intent target)
				request = target;
			string folder = System.Environment.GetEnvironmentVariable("ANDROID_PICK_DIR");
			if (!(request.Action is Intent.ActionGetContent or Intent.ActionOpenDocument or Intent.ActionPick) || folder == null || !Directory.Exists(folder))
				return null;
			var picked = Directory.GetFiles(folder).OrderBy(f => f).Select(f => Android.Net.Uri.FromFile(new Java.IO.File(f))).ToList();
			if (picked.Count == 0)
				return null;
			var result = new Intent();
			if (request.Extras.Get(Intent.ExtraAllowMultiple) is true)
			{
				result.ClipData = new ClipData(new ClipData.Item(picked[0]));
				foreach (var uri in picked.Skip(1))
					result.ClipData.AddItem(new ClipData.Item(uri));
			}
			else
				result.SetData(picked[0]);
			return result;
		}
	}
}
