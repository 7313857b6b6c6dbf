using MineVik.DataModel.Aquarium;

namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// Grid and list item for one presentation. ImageSource (the thumbnail, filled in later by a
	/// loader) and IsShared notify; the rest is set before the item is shown.
	/// </summary>
	public class AquariumPresentationItem : BaseMediaItem
	{
		byte[] image_source;
		bool is_shared;

		public AquariumPresentation Presentation { get; set; }

		public string Title { get; set; }

		public AquariumShareStatus Status { get; set; }

		/// <summary>
		/// Movable items get the shareable cell that can be reordered.
		/// </summary>
		public bool IsMovable { get; set; }

		public byte[] ImageSource
		{
			get { return image_source; }
			set
			{
				image_source = value;
				OnPropertyChanged("ImageSource");
			}
		}

		public bool IsShared
		{
			get { return is_shared; }
			set
			{
				if (is_shared != value)
				{
					is_shared = value;
					OnPropertyChanged("IsShared");
				}
			}
		}
	}
}
