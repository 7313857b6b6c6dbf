/*
 * Resolves an Android URI to a file system path or to a file name, choosing a query by SDK level:
 * below 11, 11 to 18, and 19 and above. Path lookups read the MediaStore images Data column, and
 * name lookups read the display name. The two public entry points take Xamarin.Forms.Forms.Context
 * cast to Activity and pass it to the chosen helper.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace MineVik.MobileShared.Android.Utils
{
    public class UriUtils
    {
        /// <summary>
        /// Expects a documents-provider URI whose id has a prefix before a colon, such as image:42;
        /// the part after it, 42, is matched against _id in the external images table.
        /// </summary>
        private static String GetRealPathFromURI_API19(Context context, Uri uri) {
            ICursor cursor = null;
            string result = string.Empty;

            try
            {
                String wholeID = DocumentsContract.GetDocumentId(uri);

                // Split at colon, use second item in the array
                string id = wholeID.Split(':')[1];

                string[] column = { MediaStore.Images.Media.InterfaceConsts.Data };

                // where id is equal to             
                string sel = MediaStore.Images.Media.InterfaceConsts.Id + "=?";

                cursor = context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri,
                    column, sel, new string[] { id }, null);

                var columnIndex = cursor.GetColumnIndex(column[0]);

                // If no row matches, the result stays empty; any exception above, such as an id
                // with no colon, is swallowed and also returns an empty string.
                if (cursor.MoveToFirst())
                {
                    result = cursor.GetString(columnIndex);
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Runs on success and failure alike, so the cursor is closed even when the query
                // or the read throws.
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
            return result;
        }
        private static String GetRealPathFromURI_API11to18(Context context, Uri contentUri) {
            String[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };
            String result = null;

            var cursorLoader = new CursorLoader(context, contentUri, proj, null, null, null);
            // Calling LoadInBackground directly runs the query synchronously on the calling
            // thread; a null cursor gives a null result.
            var cursor = cursorLoader.LoadInBackground() as ICursor;

            if (cursor != null)
            {
                int column_index =
                        cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                result = cursor.GetString(column_index);
            }

            return result;
        }
        private static String GetRealPathFromURI_BelowAPI11(Context context, Uri contentUri) {
            String[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };

            // Queries the content URI directly and reads the Data column of its first row.
            var cursor = context.ContentResolver.Query(contentUri, proj, null, null, null);
            var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
            cursor.MoveToFirst();

            return cursor.GetString(columnIndex);
        }
        public static String GetRealFilePath(Uri uri) {
            string path = string.Empty;
            var activity = Xamarin.Forms.Forms.Context as Activity;

            // Routes by SDK level: for example, API 16 uses the CursorLoader helper and API 21
            // uses the document-id helper.
            if ((int)Build.VERSION.SdkInt < 11)
                path = GetRealPathFromURI_BelowAPI11(activity, uri);
            else if ((int)Build.VERSION.SdkInt < 19)
                path = GetRealPathFromURI_API11to18(activity, uri);
            else
                path = GetRealPathFromURI_API19(activity, uri);

            return path;
        }

        public static String GetFilenameFromURI_API19(Context context, Uri uri) {
            // Content URIs are asked for their DisplayName column. File URIs take the last segment
            // of the path, so /storage/docs/report.pdf gives report.pdf. Other schemes, a missing
            // row or an exception give null.
            if ("content".Equals(uri.Scheme))
            {
                ICursor cursor = null;
                try
                {
                    cursor = context.ContentResolver.Query(uri, null, null, null, null);
                    var columnIndex = cursor.GetColumnIndexOrThrow(OpenableColumns.DisplayName);
                    if (cursor.MoveToFirst())
                    {
                        // Returning from inside try still runs finally, so the cursor is closed on
                        // this path too.
                        return cursor.GetString(columnIndex);
                    }
                }
                catch (Exception e)
                {
                }
                finally
                {
                    if (cursor != null)
                        cursor.Close();
                }
            }
            else if ("file".Equals(uri.Scheme))
            {
                return Path.GetFileName(uri.Path);
            }

            return null;
        }
        /// <summary>
        /// Same CursorLoader approach as the path helper, but reads the MediaStore DisplayName
        /// column.
        /// </summary>
        private static String GetFilenameFromURI_API11to18(Context context, Uri contentUri) {
            String[] proj = { MediaStore.Images.Media.InterfaceConsts.DisplayName };
            String result = null;

            var cursorLoader = new CursorLoader(context, contentUri, proj, null, null, null);
            var cursor = cursorLoader.LoadInBackground() as ICursor;

            if (cursor != null)
            {
                var column_index = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.DisplayName);
                cursor.MoveToFirst();
                result = cursor.GetString(column_index);
            }

            return result;
        }
        private static String GetFilenameFromURI_BelowAPI11(Context context, Uri contentUri) {
            String[] proj = { MediaStore.Images.Media.InterfaceConsts.DisplayName };

            var cursor = context.ContentResolver.Query(contentUri, proj, null, null, null);
            var column_index = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.DisplayName);
            cursor.MoveToFirst();

            return cursor.GetString(column_index);
        }
        public static String GetFilename(Uri uri) {
            string path = string.Empty;
            var activity = Xamarin.Forms.Forms.Context as Activity;

            // Routes by SDK level as GetRealFilePath does; only the API 19 helper checks the URI
            // scheme.
            if ((int)Build.VERSION.SdkInt < 11)
                path = GetFilenameFromURI_BelowAPI11(activity, uri);
            else if ((int)Build.VERSION.SdkInt < 19)
                path = GetFilenameFromURI_API11to18(activity, uri);
            else
                path = GetFilenameFromURI_API19(activity, uri);

            return path;
        }
    }
}
