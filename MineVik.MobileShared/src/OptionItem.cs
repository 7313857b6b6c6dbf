using MineVik.MobileShared.Models;

namespace MineVik.MobileShared
{
	/// <summary>
	/// A choice in an option list: its text, its key, whether it is chosen (notifies), and any
	/// extra data that travels with it.
	/// </summary>
	public class OptionItem : BaseModel
	{
		bool selected;

		public string Title { get; set; }

		public string Key { get; set; }

		public object Extra { get; set; }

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
