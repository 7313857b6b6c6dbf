/*
 * Delivers the first image from an ImageReader to a waiting task. The bytes of the image's first
 * plane are copied into an array, and the shared TaskCompletionSource is completed with that
 * array. If any exception occurs on the way, the task is faulted instead.
 */
using System.Threading.Tasks;
using Java.Nio;
using Android.Media;
using Java.Lang;

namespace MineVik.MobileShared.Android.NativeViews.Camera
{
	public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
	{
		private readonly TaskCompletionSource<byte[]> _taskCompletionSource;

		public ImageAvailableListener(TaskCompletionSource<byte[]> taskCompletionSource)
		{
			_taskCompletionSource = taskCompletionSource;
		}

		public void OnImageAvailable(ImageReader reader)
		{
			Image image = null;
			try
			{
				image = reader.AcquireLatestImage();

				ByteBuffer buffer = image.GetPlanes()[0].Buffer;
				byte[] bitmapBytes = new byte[buffer.Capacity()];
				buffer.Get(bitmapBytes);

				// Only the first image completes the task; later callbacks still copy their bytes
				// but discard them.
				if (!_taskCompletionSource.Task.IsCompleted)
				{
					_taskCompletionSource.SetResult(bitmapBytes);
				}
			}
			catch (System.Exception ex)
			{
				if (!_taskCompletionSource.Task.IsFaulted && !_taskCompletionSource.Task.IsCompleted)
				{
					_taskCompletionSource.SetException(ex);
				}
			}
			finally
			{
				// Closing in finally releases the acquired image whether or not the copy
				// succeeded.
				image?.Close();
			}
		}
	}
}
