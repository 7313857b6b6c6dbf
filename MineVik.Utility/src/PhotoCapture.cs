/*
 * Launches a camera or gallery activity for a picture and later looks up the file path of the
 * result. Both start methods insert an empty MediaStore image row and keep its URI in a static
 * field shared by all callers. GetLastCapturedPhotoPath queries that URI, so it belongs after the
 * started activity returns with request code CAPTURE_PICTURE.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Database;
using Android.Net;
using Uri = Android.Net.Uri;

namespace MineVik.Utility
{
	public class PhotoCapture
    {
		#region Constants

		/// <summary>
		/// Both start methods pass this request code to StartActivityForResult, so the activity's
		/// result handler can match it.
		/// </summary>
		public const int CAPTURE_PICTURE = 1001;

		#endregion

		#region Private Members

		private static Uri _LastCaptureUri;

		#endregion

		#region Public Methods

		/// <summary>
		/// Starts open camera for photo capture
		/// </summary>
		/// <param name="activity">current activity</param>
		/// <returns>returns boolean</returns>
		public static bool StartCaptureWithCamera(Activity activity)
		{
			try
			{
				// Reset first, so a failed Insert leaves Empty rather than the previous capture's
				// URI.
				_LastCaptureUri = Uri.Empty;

				Intent intent = new Intent(MediaStore.ActionImageCapture);

				// The new row's URI goes to the camera as ExtraOutput, which tells it where to
				// write the image.
				_LastCaptureUri = activity.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());

				intent.PutExtra(MediaStore.ExtraOutput, _LastCaptureUri);

				activity.StartActivityForResult(intent, CAPTURE_PICTURE);

				return true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return false;
		}

		/// <summary>
		/// Starts pick picture for the photo selection
		/// </summary>
		/// <param name="activity">current activity</param>
		/// <returns>returns boolean</returns>
		public static bool StartCaptureFromGallery(Activity activity)
		{
			try
			{
				_LastCaptureUri = Uri.Empty;

				Intent intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);

				intent.SetType("image/*");

				_LastCaptureUri = activity.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());

				intent.PutExtra(MediaStore.ExtraOutput, _LastCaptureUri);

				activity.StartActivityForResult(intent, CAPTURE_PICTURE);

				return true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return false;
		}

		/// <summary>
		/// Gets file path of the last captured photo
		/// </summary>
		/// <param name="context">Context</param>
		/// <returns>returns string path</returns>
		public static string GetLastCapturedPhotoPath(Context context)
		{
			var imagePath = string.Empty;

			try
			{
				// Only the _data column is read, and it holds the file path of the media row.
				string[] projection = { "_id", "orientation", "_data" };
				ICursor imageCursor = context.ContentResolver.Query(_LastCaptureUri, projection, null, null, null);
				imageCursor.MoveToFirst();
				imagePath = imageCursor.GetString(imageCursor.GetColumnIndexOrThrow("_data"));
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return imagePath;
		}

		#endregion
	}
}
