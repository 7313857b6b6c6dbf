/*
 * Lets the user pick a treatment card layout and one of its columns, then set that column's width
 * with a slider while a header label previews it. All state lives in the shared
 * TreatmentCardViewModel. The two drop-down buttons open popups whose choice runs a view model
 * command, and the slider sends widths through another command. The buttons, the preview label and
 * its container follow the view model through bindings. The slider works in a range shifted by 40
 * from the column width, so after each popup choice the slider is moved to match the new width.
 */
using System;

using Xamarin.Forms;

using MineVik.DataModel.Core.TreatmentCard;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    public class EditColumnWidthPage : BaseContentPage
    {        
        Slider slider;
        Label header_label;
        /// <summary>
        /// This same view model is the page's BindingContext and the command target, and the popups
        /// get it too so their lists bind to its properties.
        /// </summary>
        TreatmentCardViewModel _vm;

        public EditColumnWidthPage(TreatmentCardViewModel vm)
        {
            Title = MineVik.Resources.Strings.title_edit_width;

            _vm = vm;

            BindingContext = _vm;

            SetupLayout();
        }

        void SetupLayout()
        {
            var change_layout_btn = new DropDownButton()
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            change_layout_btn.SetBinding(DropDownButton.TextProperty, "EditWidthLayoutName");
            // The handler reads slider, which is assigned further down in SetupLayout; this works
            // because clicks can only arrive after SetupLayout has returned.
            change_layout_btn.Clicked += (object sender, EventArgs e) =>
            {
                var choose_treatment_layout_popup = new ChooseTreatmentLayout();
                choose_treatment_layout_popup.BindingContext = _vm;
                choose_treatment_layout_popup.ItemSelected += (s, args) =>
                {
                    var tc_layout = (ITreatmentCardLayout)args.Content;
                    _vm.EditColumnChangeLayoutCommand.Execute(tc_layout);

                    // Runs after the command so that ColumnWidth already belongs to the newly
                    // chosen layout; a width of 200 moves the slider to 160.
                    slider.Value = _vm.ColumnWidth - 40;

                    PopupLayout.DismissLayout();
                };

                PopupLayout.ShowPopup(choose_treatment_layout_popup);
            };

            var change_column_btn = new DropDownButton()
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            change_column_btn.SetBinding(DropDownButton.TextProperty, "SelectedColumnText");
            change_column_btn.Clicked += (object sender, EventArgs e) =>
            {
                var choose_column_popup = new ChooseColumnPopup();
                choose_column_popup.BindingContext = _vm;
                choose_column_popup.ItemSelected += (s, args) =>
                {
                    var column = (ITreatmentCardField)args.Content;
                    // Same order as for layouts: the command updates ColumnWidth for the chosen
                    // column before the slider is synced to it.
                    _vm.EditColumnChangeColumnCommand.Execute(column);

                    slider.Value = _vm.ColumnWidth - 40;

                    PopupLayout.DismissLayout();
                };

                PopupLayout.ShowPopup(choose_column_popup);
            };

            // The range 0 to 680 maps to column widths 40 to 720, since every read and write adds
            // or subtracts 40.
            slider = new Slider()
            {
                Minimum = 0,
                Maximum = 680,
                Value = _vm.ColumnWidth - 40,
                Margin = new Thickness(0, 20, 0, 20)
            };
            slider.ValueChanged += (sender, e) =>
            {
                // Skipping equal values stops the manual slider.Value assignments above from
                // sending the width back as a change. The sent value is offset by 40, e.g. a
                // slider value of 100 sends 140, and the check compares the offset value too.
                if (e.NewValue + 40 != _vm.ColumnWidth)
                    _vm.EditColumnChangeSliderCommand.Execute((int)e.NewValue + 40);
            };

            Label preview_label = new Label()
            {
                Text = MineVik.Resources.Strings.title_preview + ":",
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            header_label = new Label()
            {
                TextColor = Color.White,
                BackgroundColor = Color.Blue,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 30,
                MinimumHeightRequest = 30
            };
            header_label.SetBinding(Label.TextProperty, "ColumnText");
            // Width and minimum width both follow ColumnWidth so the preview label keeps exactly
            // the chosen width instead of shrinking to fit its text.
            header_label.SetBinding(Label.WidthRequestProperty, "ColumnWidth");
            header_label.SetBinding(Label.MinimumWidthRequestProperty, "ColumnWidth");

            ContentView header_label_content_view = new ContentView()
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                        header_label,
                        new BoxView()
                        {
                            Color = Color.Transparent
                        }
                    }
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The wrapper gets the same width so the centered preview is as wide as the column;
            // inside the horizontal ScrollView below, widths larger than the screen can be
            // scrolled.
            header_label_content_view.SetBinding(ContentView.WidthRequestProperty, "ColumnWidth");
            header_label_content_view.SetBinding(ContentView.MinimumWidthRequestProperty, "ColumnWidth");

            StackLayout general_stack = new StackLayout()
            {
                Margin = 10,
                Children =
                {
                    change_layout_btn,
                    change_column_btn,
                    slider,
                    preview_label,
                    new ScrollView()
                    {
                        Content = header_label_content_view,
                        Orientation = ScrollOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }
                }
            };

            Content = general_stack;
        }
    }
}
