using MineVik.MobileShared.Models;

namespace MineVik.MobileShared
{
	/// <summary>
	/// Row of a radio list wrapping one option (Source). The row shows the option's text, and
	/// ImageSource names the radio image for its state.
	/// </summary>
	public class RadioButtonItem : BaseModel
	{
		string image_source;
		bool selected;

		public object Source { get; set; }

		public object Extra { get; set; }

		public string Title
		{
			get { return Source?.ToString(); }
		}

		public string ImageSource
		{
			get { return image_source; }
			set
			{
				if (image_source != value)
				{
					image_source = value;
					OnPropertyChanged("ImageSource");
				}
			}
		}

		public bool Selected
		{
			get { return selected; }
			set
			{
				if (selected != value)
				{
					selected = value;
					OnPropertyChanged("Selected");
				}
			}
		}
	}
}
