/*
 * A filter card for the aquarium view model: it has a diagnosis dropdown, a treatment dropdown and
 * a search bar, arranged in a grid inside a Card. When an AquariumPageItem arrives as the binding
 * context, the card swaps it for the item's VM, so the "DiagnosisSelection", "TreatmentSelection"
 * and "SearchBarText" bindings resolve against that view model. Each dropdown tap builds a popup
 * bound to the same view model and shows it through pop_layout. Picking an item dismisses the
 * popup and runs the matching option command. Clearing the search text to blank runs
 * EmptySearchCommand, and completing non-blank text runs FilterSearchCommand.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Core;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class AquariumFilterCard : ContentView
    {
		/// <summary>
		/// Null until OnBindingContextChanged sets it, and every click and text handler below
		/// dereferences it, so a binding context must be assigned before the user interacts.
		/// </summary>
		AquariumViewModel view_model;
        /// <summary>
        /// Kept as a field so the dropdown handlers and FocusSearch/UnfocusSearch can reach the
        /// search bar after SetupLayout returns.
        /// </summary>
        BaseSearchBar search_bar;

        /// <summary>
        /// Assigned from outside the card; DiagnosisClicked and TreatmentClicked use it without a
        /// null check, so it must be set before either dropdown is tapped.
        /// </summary>
        public PopupWrapper pop_layout { get; set; }

        public AquariumFilterCard()
        {
            SetupLayout();
        }

        void SetupLayout ()
        {
            var diag_label = new Label()
            {
                Text = Strings.label_diagnosis_filter,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            
            var diagnosis_dd_button = new DropDownButton()
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 25,
                TextColor = Color.White,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(Colors.aquarium_primary_dark)
            };

            diagnosis_dd_button.SetBinding(DropDownButton.TextProperty, "DiagnosisSelection");
            diagnosis_dd_button.Clicked += DiagnosisClicked;
            // Handlers run in subscription order, so the popup is shown first and then the search
            // bar loses focus.
            diagnosis_dd_button.Clicked += (sender, e) => search_bar.Unfocus();

            var treat_label = new Label()
            {
                Text = Strings.label_treatment_filter,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var treatment_dd_button = new DropDownButton()
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 25,
                Padding = 0,
                TextColor = Color.White,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(Colors.aquarium_primary_dark)
            };

            treatment_dd_button.SetBinding(DropDownButton.TextProperty, "TreatmentSelection");
            treatment_dd_button.Clicked += TreatmentClicked;
            treatment_dd_button.Clicked += (sender, e) => search_bar.Unfocus();

            search_bar = new BaseSearchBar()
            {
                Placeholder = Strings.ph_search,
				GlassType = GlassType.Primary
            };

            // TwoWay lets typed text flow back into SearchBarText, and lets view-model changes to
            // that property update the bar.
            search_bar.SetBinding(BaseSearchBar.TextProperty, 
                                  new Binding("SearchBarText", mode: BindingMode.TwoWay));

            // Runs on every keystroke, but EmptyText acts only when the text has become blank.
            search_bar.TextChanged += (sender, e) => EmptyText(search_bar.Text);
            search_bar.Completed += (sender, e) => FilterSearch(search_bar.Text);

            // Labels sit in row 0 and buttons in row 1, both in fixed 25-unit rows and split
            // across two equal star columns; the search bar sits in the auto row 2.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 5,
                ColumnSpacing = 15,
                Padding = new Thickness(15, 10, 0, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (25, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength (25, GridUnitType.Absolute) },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children =
                {
                    { diag_label, 0, 0 },
                    { treat_label, 1, 0 },
                    { diagnosis_dd_button, 0, 1 },
                    { treatment_dd_button, 1, 1},
                    { search_bar, 0, 2}
                }
            };

            // Spans the search bar across both star columns so it is as wide as the two dropdowns
            // together.
            Grid.SetColumnSpan(search_bar, 2);

            // The fixed rows, spacing and vertical padding add up to 80 (10+25+5+25+5+10) of the
            // 125 requested, leaving about 45 for the search bar row.
            var wrapper = new Card
            {
                HeightRequest = 125,
                CornerRadius = 0,
                Content = grid
            };

            Content = wrapper;
        }

        protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
            // Setting BindingContext below calls this method again; the second time the context
            // equals view_model, so the check ends the loop. The cast throws for any other
            // non-null context type.
            if (BindingContext != null && BindingContext != view_model)
			{
                view_model = ((AquariumPageItem)BindingContext).VM;
				BindingContext = view_model;
			}

		}

        public void FocusSearch()
        {
            // Queues the focus change on the UI thread, so callers on any thread can use it.
            Device.BeginInvokeOnMainThread(() =>
            {
                search_bar.Focus();
            });
        }

        public void UnfocusSearch()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                search_bar.Unfocus();
            });
        }

        /// <summary>
        /// Builds a new popup on every tap and subscribes its PageSizeChanged to
        /// pop_layout.SizeChanged, so the popup tracks the host's size.
        /// </summary>
        void DiagnosisClicked(object sender, EventArgs e)
        {
            var popup = new ChooseDiagnosisPopup();
            popup.BindingContext = view_model;

            popup.ItemSelected += (s, args) =>
            {
                // Dismisses the popup first, then passes the chosen RadioButtonItem's Source to
                // the view-model command.
                pop_layout.DismissLayout();
                view_model.DiagnosisOptionSelectedCommand.Execute(((RadioButtonItem)args.Content).Source);
            };

            pop_layout.SizeChanged += popup.PageSizeChanged;
            pop_layout.ShowPopup(popup);
        }

        void TreatmentClicked(object sender, EventArgs e)
        {
            var popup = new ChooseTreatmentPopup();
            popup.BindingContext = view_model;

            popup.ItemSelected += (s, args) =>
            {
                pop_layout.DismissLayout();
                view_model.TreatmentOptionSelectedCommand.Execute(((RadioButtonItem)args.Content).Source);
            };

            pop_layout.SizeChanged += popup.PageSizeChanged;
            pop_layout.ShowPopup(popup);
        }

        void EmptyText(string text)
        {
            // Null, "" and whitespace all count as empty. Deleting the last character gives "",
            // which runs EmptySearchCommand.
            if (string.IsNullOrWhiteSpace(text))
                view_model.EmptySearchCommand.Execute(text);
        }

        void FilterSearch(string filter)
        {
            // Blank input is ignored on Completed; for example, submitting "  " runs no command.
            if (string.IsNullOrWhiteSpace(filter))
                return;

            view_model.FilterSearchCommand.Execute(filter);
        }
    }
}
