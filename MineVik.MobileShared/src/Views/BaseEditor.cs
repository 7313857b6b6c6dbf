using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Base editor extends Xamarin form's editor and is the defaut Editor element in
	/// the framework.
	/// </summary>
	public class BaseEditor : Editor
	{
		/// <summary>
		/// App-wide switches read by the platform renderers when the control is created.
		/// </summary>
		public static bool DisableClipboard;
		public static bool AutoCapitalization;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseEditor"/> class.
		/// </summary>
		public BaseEditor()
		{
		}
	}
}
