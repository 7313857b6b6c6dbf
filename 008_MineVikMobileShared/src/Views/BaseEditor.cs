using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Base editor extends Xamarin form's editor and is the defaut Editor element in
	/// the framework.
	/// </summary>
	public class BaseEditor : Editor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BaseEditor"/> class.
		/// </summary>
		public BaseEditor()
		{
		}
	}
}
