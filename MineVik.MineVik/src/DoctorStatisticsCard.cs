/*
 * Shows a card headed by a statistics title, with five labelled figures in a two-column grid: gray
 * captions on the left and bold red values on the right. The values are bound one-way to
 * UnbilledContracts, UnbilledBenefits, PatientTotal, InsuranceTotal and UnstartedTreatment. The
 * card sets no BindingContext of its own, so these names resolve against whatever context it
 * inherits; in DoctorProfilePage that is the DoctorProfileViewModel.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class DoctorStatisticsCard : ContentView
	{
		public DoctorStatisticsCard ()
		{
			SetupLayout ();		
		}

		private void SetupLayout(){

			// One style shared by all five caption labels, so captions can be restyled in a single
			// place.
			Style labelstyle = new Style (typeof(Label)) {
				Setters = {
					new Setter {Property = Label.FontSizeProperty, Value = 14},
					new Setter {Property = Label.TextColorProperty, Value = Color.Gray},
					new Setter {Property = BackgroundColorProperty, Value = Color.Transparent},
					new Setter {Property = HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},	
				}
			};

			// One style shared by all five value labels. It sets bold red text, vertically centred
			// in the row.
			Style labelvaluestyle = new Style (typeof(Label)) {
				Setters = {
					new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center},
					new Setter {Property = Label.FontSizeProperty, Value = 14},
					new Setter {Property = Label.TextColorProperty, Value = Color.Red},
					new Setter {Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
					new Setter {Property = BackgroundColorProperty, Value = Color.Transparent},
					new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = LayoutOptions.End},
					new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center}
				}
			};

			Label lblUnbilledContracts = new Label { Text = MineVik.Resources.Strings.unbilled_contracts, Style = labelstyle };
			Label lblUnbilledContractsValue = new Label { Style = labelvaluestyle};
			// The value label shows whatever the bound property holds; until a context provides
			// it, the label stays empty.
			lblUnbilledContractsValue.SetBinding (Label.TextProperty, "UnbilledContracts", BindingMode.OneWay, null);

			Label lblUnbilledBenefits = new Label { Text = MineVik.Resources.Strings.unbilled_benefits, Style = labelstyle };
			Label lblUnbilledBenefitsValue = new Label { Style = labelvaluestyle};
			lblUnbilledBenefitsValue.SetBinding (Label.TextProperty, "UnbilledBenefits", BindingMode.OneWay, null);

			Label lblPatientTotalDue = new Label { Text = MineVik.Resources.Strings.patient_total_due, Style = labelstyle };
			Label lblPatientTotalDueValue = new Label { Style = labelvaluestyle };
			lblPatientTotalDueValue.SetBinding (Label.TextProperty, "PatientTotal", BindingMode.OneWay, null);

			Label lblInsTotalDue = new Label { Text = MineVik.Resources.Strings.ins_total_due, Style = labelstyle };
			Label lblInsTotalDueValue = new Label { Style = labelvaluestyle };
			lblInsTotalDueValue.SetBinding (Label.TextProperty, "InsuranceTotal", BindingMode.OneWay, null);

			Label lblUnstartedTreatment = new Label { Text = MineVik.Resources.Strings.unstarted_treatments, Style = labelstyle };
			Label lblUnstartedTreatmentValue = new Label { Style = labelvaluestyle };
			lblUnstartedTreatmentValue.SetBinding (Label.TextProperty, "UnstartedTreatment", BindingMode.OneWay, null);

			// Five Auto rows, one for each statistic. The Auto first column is as wide as the
			// longest caption, and the Star second column gets all the remaining width for the
			// values.
			Grid grid = new Grid{
				RowSpacing = 5,
				Margin = new Thickness(10,0,0,0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = {
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Auto}
				},
				ColumnDefinitions = {
					new ColumnDefinition {Width= new GridLength(1, GridUnitType.Auto)},
					new ColumnDefinition {Width= new GridLength(1, GridUnitType.Star)}
				}
			};

			// Grid.Children.Add takes the column first and then the row, so (1,0) puts the value
			// in the right column of the first row.
			grid.Children.Add (lblUnbilledContracts, 0,0);
			grid.Children.Add (lblUnbilledContractsValue, 1,0);
			grid.Children.Add (lblUnbilledBenefits, 0,1);
			grid.Children.Add (lblUnbilledBenefitsValue, 1,1);
			grid.Children.Add (lblPatientTotalDue, 0,2);
			grid.Children.Add (lblPatientTotalDueValue, 1,2);
			grid.Children.Add (lblInsTotalDue, 0,3);
			grid.Children.Add (lblInsTotalDueValue, 1,3);
			grid.Children.Add (lblUnstartedTreatment, 0,4);
			grid.Children.Add (lblUnstartedTreatmentValue, 1,4);


			Label title = new Label {
				Text = MineVik.Resources.Strings.ch_statistics,
				FontSize = 16,
				TextColor = Color.Gray,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
			};

			StackLayout stack = new StackLayout {
				Spacing = 5,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness (10, 10, 15, Device.OnPlatform(10,20,0)),
				Children = {
					title,
					grid
				}
			};

			// The card has square corners, matching the other cards on the doctor profile page.
			Content = new Card (){
				CornerRadius = 0,
				Content = stack
			};
		}
	}
}
