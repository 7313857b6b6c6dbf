using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Small popup of a fixed Size aligned to the top right corner, as a menu under a header
    /// button. AdjustDimensions re-applies the size after a layout change.
    /// </summary>
    public class AlignedSimplePopup : BasePopup
    {
        public Xamarin.Forms.Size Size { get; set; }

        public AlignedSimplePopup()
        {
            BackgroundColor = Color.White;
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.Start;
        }

        public new void AdjustDimensions()
        {
            Margin = new Thickness(0, 55, 10, 0);
            WidthRequest = Size.Width;
            HeightRequest = Size.Height;
        }
    }
}
