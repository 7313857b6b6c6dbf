/*
 * Declares how images are taken from the gallery, which is awaited, or from the recent camera
 * roll, each by scale and compression values, with overloads that add a thumbnail width and
 * height.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Interfaces
{
	public interface IPicturePicker {
		Task<List<DeviceImage>> GetImagesFromGalleryAsync (float scale, float compression);
		Task<List<DeviceImage>> GetImagesFromGalleryAsync (float scale, float compression, int thumbnail_width, int thumbnail_height);

		/// <summary>
		/// max_img_count caps how many images the user can pick.
		/// </summary>
		Task<List<DeviceImage>> GetImagesFromGalleryAsync (string[] mime_types, float scale, float compression, int thumbnail_width, int thumbnail_height, int max_img_count);

		/// <summary>
		/// Despite the Async suffix these return a List, not a Task, so the result comes back
		/// synchronously.
		/// </summary>
		List<DeviceImage> GetRecentCameraRollAsync (float scale, float compression);
		List<DeviceImage> GetRecentCameraRollAsync (float scale, float compression, int thumbnail_width, int thumbnail_height);
	}
}
