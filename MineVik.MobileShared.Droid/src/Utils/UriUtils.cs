/*
 * Resolves an Android content or file Uri into a filesystem path or a display name. It queries the
 * media content provider and picks the query method by the running API level: below 11, 11 to 18,
 * or 19 and above. The two public entry points, GetRealFilePath and GetFilename, take the context
 * from Xamarin.Forms, cast it to an Activity, and dispatch to the matching private helper.
 * Depending on the path taken and the failure, lookups end in an empty string, null or an
 * exception.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms;

namespace MineVik.MobileShared.Droid.Utils
{
    public class UriUtils
    {
        /// <summary>
        /// Used on API 19 and above, where the Uri is a document Uri. The media row ID after the
        /// colon in its document ID is looked up in the external images table.
        /// </summary>
        private static string GetRealPathFromURI_API19 (Context context, Android.Net.Uri uri)
        {
            ICursor cursor = null;
            string filepath = string.Empty;
            try {
                string wholeID = DocumentsContract.GetDocumentId (uri);
                // A document ID such as "image:42" yields "42". An ID without a colon throws here,
                // and the catch below turns that into an empty result.
                string id = wholeID.Split (':') [1];
                string [] column = { MediaStore.Images.ImageColumns.Data };
                string sel = MediaStore.Images.Media.InterfaceConsts.Id + "=?";
                cursor = context.ContentResolver.Query (MediaStore.Images.Media.ExternalContentUri,
                        column, sel, new string [] { id }, null);
                int columnIndex = cursor.GetColumnIndex (column [0]);
                if (cursor.MoveToFirst ()) {
                    filepath = cursor.GetString (columnIndex);
                }
            } catch (Exception) {
            } finally {
                if (cursor != null) {
                    cursor.Close ();
                }
            }
            return filepath;
        }

        /// <summary>
        /// CursorLoader.LoadInBackground runs the query synchronously on the calling thread here.
        /// The method returns null only when no cursor comes back.
        /// </summary>
        private static string GetRealPathFromURI_API11to18 (Context context, Android.Net.Uri contentUri)
        {
            string [] proj = { MediaStore.Images.ImageColumns.Data };
            string result = null;

            CursorLoader cursorLoader = new CursorLoader (
                    context,
                    contentUri, proj, null, null, null);
            ICursor cursor = cursorLoader.LoadInBackground () as ICursor;

            if (cursor != null) {
                int column_index =
                        cursor.GetColumnIndexOrThrow (MediaStore.Images.ImageColumns.Data);
                // The result of MoveToFirst is not checked, so an empty result set makes GetString
                // fail.
                cursor.MoveToFirst ();
                result = cursor.GetString (column_index);
            }
            return result;
        }

        private static string GetRealPathFromURI_BelowAPI11 (Context context, Android.Net.Uri contentUri)
        {
            string [] proj = { MediaStore.Images.ImageColumns.Data };
            ICursor cursor = context.ContentResolver.Query (contentUri, proj, null, null, null);
            int column_index = cursor.GetColumnIndexOrThrow (MediaStore.Images.ImageColumns.Data);
            cursor.MoveToFirst ();
            return cursor.GetString (column_index);
        }

        /// <summary>
        /// For example, on API 21 both checks fail and the API 19 helper is used. If the Forms
        /// context is not an Activity, context is null and the helper receives null.
        /// </summary>
        public static string GetRealFilePath (Android.Net.Uri uri)
        {
            string path = string.Empty;
            Android.App.Activity context = Xamarin.Forms.Forms.Context as Android.App.Activity;
            if ((int) Android.OS.Build.VERSION.SdkInt < 11)
                path = GetRealPathFromURI_BelowAPI11 (context, uri);
            else if (((int) Android.OS.Build.VERSION.SdkInt) < 19)
                path = GetRealPathFromURI_API11to18 (context, uri);
            else
                path = GetRealPathFromURI_API19 (context, uri);
            return path;
        }

        /// <summary>
        /// A "content" Uri is queried with every column to read its display name. A "file" Uri
        /// gives the last segment of its path. Any other scheme, an empty row or a failed query
        /// returns null.
        /// </summary>
        public static string GetFilenameFromURI_API19 (Context context, Android.Net.Uri uri)
        {
            if ("content".Equals (uri.Scheme)) {
                ICursor cursor = null;
                try {
                    cursor = context.ContentResolver.Query (uri, null, null, null, null);
                    int columnIndex = cursor.GetColumnIndexOrThrow (MediaStore.Images.ImageColumns.DisplayName);
                    if (cursor.MoveToFirst ()) {
                        return cursor.GetString (columnIndex);
                    }
                } catch (Exception) {
                } finally {
                    if (cursor != null) {
                        cursor.Close ();
                    }
                }
            } else if ("file".Equals (uri.Scheme)) {
                // For a path of "/sdcard/a/b.jpg" this returns "b.jpg".
                return System.IO.Path.GetFileName (uri.Path);
            }
            return null;
        }

        private static string GetFilenameFromURI_API11to18 (Context context, Android.Net.Uri contentUri)
        {
            string [] proj = { MediaStore.Images.ImageColumns.DisplayName };

            string result = null;
            CursorLoader cursorLoader = new CursorLoader (
                    context,
                    contentUri, proj, null, null, null);
            ICursor cursor = cursorLoader.LoadInBackground () as ICursor;

            if (cursor != null) {
                int column_index =
                        cursor.GetColumnIndexOrThrow (MediaStore.Images.ImageColumns.DisplayName);
                cursor.MoveToFirst ();
                result = cursor.GetString (column_index);
            }
            return result;
        }

        private static string GetFilenameFromURI_BelowAPI11 (Context context, Android.Net.Uri contentUri)
        {
            string [] proj = { MediaStore.Images.ImageColumns.DisplayName };
            ICursor cursor = context.ContentResolver.Query (contentUri, proj, null, null, null);
            int column_index = cursor.GetColumnIndexOrThrow (MediaStore.Images.ImageColumns.DisplayName);
            cursor.MoveToFirst ();
            return cursor.GetString (column_index);
        }

        /// <summary>
        /// Dispatches by API level in the same way as GetRealFilePath, but reads the display-name
        /// column instead of the data column.
        /// </summary>
        public static string GetFilename (Android.Net.Uri uri)
        {
            string filename = string.Empty;
            Android.App.Activity context = Xamarin.Forms.Forms.Context as Android.App.Activity;
            if ((int) Android.OS.Build.VERSION.SdkInt < 11)
                filename = GetFilenameFromURI_BelowAPI11 (context, uri);
            else if (((int) Android.OS.Build.VERSION.SdkInt) < 19)
                filename = GetFilenameFromURI_API11to18 (context, uri);
            else
                filename = GetFilenameFromURI_API19 (context, uri);
            return filename;
        }
    }
}
