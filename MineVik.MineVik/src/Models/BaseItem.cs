using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
	/// <summary>
	/// Base of the app's bindable list items: a titled row.
	/// </summary>
	public class BaseItem : BaseModel
	{
		string title;

		public string Title
		{
			get { return title; }
			set { if (title != value) { title = value; OnPropertyChanged("Title"); } }
		}
	}
}
