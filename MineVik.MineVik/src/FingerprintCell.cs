/*
 * Builds a settings row with a title, a description and a switch that mirrors the fingerprint
 * setting stored through Program. The switch starts from the stored value when the cell is created
 * and writes every toggle straight back, so the setting changes without any separate save step.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class FingerprintCell : ViewCell
    {
        public FingerprintCell()
        {
            Label title_label = new Label()
            { 
                Text = Resources.Strings.fingerprints,
                TextColor = Color.Black,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Switch switch_control = new Switch()
            {
                IsToggled = Program.GetFingerprintEnabledSetting(),
                HorizontalOptions = LayoutOptions.End
            };
            // Toggled also fires on any later programmatic change to IsToggled, which would then
            // be written back the same way.
            switch_control.Toggled += (object sender, ToggledEventArgs e) =>
            {
                Program.SetFingerprintEnabledSetting(e.Value);
            };

            StackLayout title_stack = new StackLayout()
            { 
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    title_label,
                    switch_control
                }
            };
           
            Label desc_label = new Label()
            {
                Text = Resources.Strings.fingerprints_desc,
                FontSize = 12,
                TextColor = Color.Gray
            };

            StackLayout general_stack = new StackLayout()
            {
                Padding = new Thickness(15, Device.OnPlatform<int>(10, 5, 0), 15, 10),
                Children =
                {
                    title_stack,
                    desc_label
                }
            };

            View = general_stack;
        }
    }
}
