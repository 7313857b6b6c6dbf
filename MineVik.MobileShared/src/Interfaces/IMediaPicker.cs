/*
 * Contract for picking gallery media, returned asynchronously as a list of strings.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MineVik.MobileShared.Interfaces
{
	public interface IMediaPicker {
		Task<List<string>> GetMediaFromGalleryAsync ();
	}
}
