/*
 * A ContentView that holds gradient settings: a Horizontal flag and start and end colors, both
 * transparent by default.
 */
using Xamarin.Forms;
namespace MineVik.MobileShared.Views
{

  public class GradientView : ContentView
  {

    public bool Horizontal { get; set; }

    public Color StartColor { get; set; } = Xamarin.Forms.Color.Transparent;

    public Color EndColor { get; set; } = Xamarin.Forms.Color.Transparent;

  }

}
