namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// A list row the user can pick: its text and whether it is picked.
	/// </summary>
	public class SelectableItem : BaseModel
	{
		string title;
		bool is_selected;

		public string Title
		{
			get { return title; }
			set { if (title != value) { title = value; OnPropertyChanged("Title"); } }
		}

		public bool IsSelected
		{
			get { return is_selected; }
			set { if (is_selected != value) { is_selected = value; OnPropertyChanged("IsSelected"); } }
		}
	}
}
