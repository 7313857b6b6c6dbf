/*
 * Contract for picking gallery media filtered by MIME types and capped at a maximum file count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Interfaces
{
	public interface IDocumentBrowser
	{
		Task<List<DeviceMedia>> GetMediaFromGalleryAsync (string[] mime_types, int max_file_count);
	}
}
