/*
 * Builds a card of up to four stacked labels bound by name to the binding context: the practice
 * name, the spouse name, a notes heading and the notes. Each label's visibility is bound to its
 * own flag. The heading and the notes share one flag, so they appear and hide together.
 */
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Card with the doctor's practice name, spouse and notes, each shown only when the view model
    /// has it.
    /// </summary>
    public class DoctorMoreInfoCard : ContentView
    {
        public DoctorMoreInfoCard()
        {
            var practice = new Label { FontSize = 16, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            practice.SetBinding(Label.TextProperty, "PracticeName");
            practice.SetBinding(IsVisibleProperty, "ShowPracticeName");
            var spouse = new Label { FontSize = 14, TextColor = Color.Gray };
            spouse.SetBinding(Label.TextProperty, "SpouseName");
            spouse.SetBinding(IsVisibleProperty, "ShowSpouseName");
            var notes_title = new Label { Text = MineVik.Resources.Strings.label_notes, FontSize = 14, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };
            // Bound to the same flag as the notes label below, so the heading never shows without
            // its text.
            notes_title.SetBinding(IsVisibleProperty, "ShowDoctorNotes");
            var notes = new Label { FontSize = 14, TextColor = Color.Black };
            notes.SetBinding(Label.TextProperty, "Notes");
            notes.SetBinding(IsVisibleProperty, "ShowDoctorNotes");
            Content = new Card
            {
                Padding = new Thickness(15, 10),
                Content = new StackLayout { Spacing = 5, Children = { practice, spouse, notes_title, notes } }
            };
        }
    }
}
