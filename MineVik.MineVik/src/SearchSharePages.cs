/*
 * Gives the patient, billing party and doctor search pages a shared frame. SearchSharePage takes
 * the list that the SearchPage base constructor set as Content, hides the navigation bar, and
 * stacks its own coloured bar above that list. The three subclasses only pass their view model
 * type and a localized title.
 */
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Search page pushed from the message compose page: the search list under its own bar with a
    /// back arrow and the title, as SearchShareEmployeePage has for employees.
    /// </summary>
    public abstract class SearchSharePage : SearchPage
    {
        protected SearchSharePage(BaseSearchViewModel vm, string title) : base(vm)
        {
            HideNavBar = true;
            Title = title;

            var back = new ContentView
            {
                HeightRequest = 55,
                WidthRequest = 55,
                Content = new ArrowIcon { IconColor = Color.White, Margin = new Thickness(20, 0, 0, 0), VerticalOptions = LayoutOptions.CenterAndExpand }
            };
            // Tapping the 55-unit square pops this page off the Navigation stack it was pushed
            // onto.
            back.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await Navigation.PopAsync()) });
            // The 60-unit left margin keeps the title text clear of the back arrow, which shares
            // the same bar.
            var title_label = new Label { Text = title, FontSize = 20, TextColor = Color.White, Margin = new Thickness(60, 0, 0, 0), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand };

            var bar = new AbsoluteLayout { HeightRequest = 55, BackgroundColor = Color.FromHex(Colors.primary), HorizontalOptions = LayoutOptions.FillAndExpand };
            // Proportional bounds 0, 0, 1, 1 make the title fill the whole bar; the back area is
            // added after it, so it lies on top.
            bar.Children.Add(title_label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Position and height are proportional while the width stays absolute: the back area
            // sits at the bar's left edge, 55 units wide and as tall as the bar.
            bar.Children.Add(back, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

            // This is the content the base constructor built; it is kept and placed under the bar
            // in the new stack.
            var content = Content;
            Content = new StackLayout { Spacing = 0, Children = { bar, content } };
        }
    }

    public class SearchSharePatientsPage : SearchSharePage
    {
        public SearchSharePatientsPage(PatientSearchViewModel vm) : base(vm, Strings.title_search_patients)
        {
        }
    }

    public class SearchShareBillingPartiesPage : SearchSharePage
    {
        public SearchShareBillingPartiesPage(BillingPartySearchViewModel vm) : base(vm, Strings.title_search_billingparties)
        {
        }
    }

    public class SearchShareDoctorsPage : SearchSharePage
    {
        public SearchShareDoctorsPage(DoctorSearchViewModel vm) : base(vm, Strings.title_search_doctors)
        {
        }
    }
}
