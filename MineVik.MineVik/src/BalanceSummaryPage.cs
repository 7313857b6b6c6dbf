/*
 * Builds a balance summary screen for one entity. A single-row header with patient, insurance and
 * total columns sits above a list whose item template and items come by binding from a
 * BalanceSummaryViewModel created for the given entity id and type. The list is placed inside the
 * inherited ActivityIndicator.
 */
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	public class BalanceSummaryPage : BaseContentPage
	{
		public BalanceSummaryPage (string entity_id, enumEntityType type)
		{
			Title = Strings.title_balance_summary;

			// SetupLayout binds the list to ListTemplate and ItemsSource, which resolve against
			// this view model.
			BindingContext = new BalanceSummaryViewModel (entity_id, type);
      SetupLayout ();
		}

    private void SetupLayout()
    {
      // create the cells of the header row
      var pat_label = new Label()
      {
        Text = Strings.balance_summary_patient_colheader,
        FontSize = 14,
        TextColor = Color.White,
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.End,
      };
      var ins_label = new Label()
      {
        Text = Strings.balance_summary_ins_colheader,
        FontSize = 14,
        TextColor = Color.White,
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.End,
      };
      var total_label = new Label()
      {
        Text = Strings.balance_summary_total_colheader,
        FontSize = 14,
        TextColor = Color.White,
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.End,
      };

      //create the header row
      var header_row = new Grid
      {
        BackgroundColor = Color.FromHex (Colors.primary),
        Padding = new Thickness (0, 0, 10, 0),
        ColumnSpacing = 0,
        RowSpacing = 0,
        RowDefinitions =
        {
          new RowDefinition { Height = new GridLength (25, GridUnitType.Absolute) },
        },
        ColumnDefinitions =
        {
          new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
        }
      };
      // Each label goes to row 0 of its own column. The star widths 3.5, 1.5 and 1.5 share what is
      // left after the 10-unit right padding, so a 350-wide row gives about 183, 78 and 78.
      header_row.Children.Add(pat_label, 0, 0);
      header_row.Children.Add(ins_label, 1, 0);
      header_row.Children.Add(total_label, 2, 0);

      ListView multi_list = new ListView { HasUnevenRows = true, BackgroundColor = Color.White, SeparatorColor = Color.Black, Footer = "", VerticalOptions = LayoutOptions.FillAndExpand};

      // Each selection is cleared at once, so rows never stay highlighted. Clearing SelectedItem
      // raises ItemSelected again with a null item, and the early return ignores that call.
      multi_list.ItemSelected += (sender, e) =>
      {
        if (e.SelectedItem == null) return;
        multi_list.SelectedItem = null; // de-select the row
      };
      multi_list.SetBinding(ListView.ItemTemplateProperty, "ListTemplate");
      multi_list.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");

      // The list becomes the content of the inherited ActivityIndicator. Both expand, so the list
      // fills the space under the 25-unit header.
      ActivityIndicator.Content = multi_list;
      ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

      var new_view = new StackLayout {
          Spacing = 0,
          Children = {
              header_row,
              ActivityIndicator
          }
      };

      this.Content = new_view;
    }
	}
}
