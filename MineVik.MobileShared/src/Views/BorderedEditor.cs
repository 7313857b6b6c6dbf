using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Editor drawn with a border by the platform BorderedEditorRenderer.
	/// </summary>
	public class BorderedEditor : Editor
	{
	}
}
