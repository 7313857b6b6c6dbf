/*
 * Asynchronously picks media from the gallery and returns a list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MineVik.MineVik.Interfaces
{
    public interface IMediaPicker
    {
		Task<List<string>> GetMediaFromGalleryAsync();
	}
}
