/*
 * A settings list cell that shows a bold title beside a switch, with a gray description
 * underneath. The switch reads Program.GetShowServerListSetting only once, when the cell is built.
 * Every toggle is written back through Program.SetShowServerListSetting, so only changes made in
 * this cell after that are reflected in the stored setting.
 */
using MineVik.MineVik.Resources;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ServerToggleCell : ViewCell
    {
        public ServerToggleCell()
        {
            // StartAndExpand lets the title take the spare width, which pushes the End-aligned
            // switch to the right.
            Label title = new Label
            {
                Text = Strings.btn_show_server_list,
                TextColor = Color.Black,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Label description = new Label
            {
                Text = Strings.desc_show_server_list,
                FontSize = 12,
                TextColor = Color.Gray
            };

            Switch switch_box = new Switch
            {
                IsToggled = Program.GetShowServerListSetting(),
                HorizontalOptions = LayoutOptions.End
            };
            switch_box.Toggled += (object sender, ToggledEventArgs e) => 
            {
                Program.SetShowServerListSetting(e.Value);
            };

            StackLayout notification_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    title,
                    switch_box
                }
            };

			StackLayout layout = new StackLayout
			{
                Padding = new Thickness(15, Device.OnPlatform(10, 5, 0), 15, 10),
	            Children = 
		            { 
		                notification_layout,
                        description
		            }
	        };

			View = layout;
        }
    }
}
