using System.ComponentModel;

namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// Base of the bindable list models: subclasses call OnPropertyChanged from their setters.
	/// </summary>
	public class BaseModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
