/*
 * Builds a calendar-day tile inside a card: a day label near the top right, a centered column of
 * date, appointment count, note count and a closed label, and a box outline over it. Callers pass
 * binding paths to the Set…Binding methods, which bind label text or outline color to the
 * inherited BindingContext. The IsClosed property's change callback swaps the count labels for the
 * closed label, and callers attach tap handling through SetGesture.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;

using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class ScheduleDayButton : ContentView
    {
        /// <summary>
        /// Defaults to false and binds two-way. OnIsClosedChanged runs only when the value changes,
        /// so the starting label visibility in Setup has to match the false default.
        /// </summary>
        public static readonly BindableProperty IsClosedProperty = BindableProperty.Create("IsClosed", typeof(bool), typeof(ScheduleDayButton), false, BindingMode.TwoWay, null, OnIsClosedChanged);

        public bool IsClosed
        {
            get { return (bool)GetValue(IsClosedProperty); }
            set { SetValue(IsClosedProperty, value); }
        }

        private Label date;
        private Label num_appointments;
        private Label num_notes;
        private Label day;
        private Label closed;

        private ShapeView outline;

        private RelativeLayout relativeLayout;

        public ScheduleDayButton()
        {
            Setup();
        }

        private void Setup()
        {
            // Every label uses font size 12 on phones and 24 on other idioms.
            date = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24,
                FontAttributes = FontAttributes.Bold,
            };

            num_appointments = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24,
                FontAttributes = FontAttributes.Bold,
            };

            num_notes = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24,
                FontAttributes = FontAttributes.Bold,
            };

            // Starts hidden to match the false default of IsClosed, because the change callback
            // does not run for the default value.
            closed = new Label
            {
                Text = MineVik.Resources.Strings.closed,
                TextColor = Color.Gray,
                FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false,
            };

            relativeLayout = new RelativeLayout();

            var stackLayout = new StackLayout()
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    date, 
                    num_appointments, 
                    num_notes, 
                    closed
                }
            };

            day = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 24,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };

            // The day label takes the parent's full size, shifted 10 left and 5 down. End
            // alignment puts its text near the top right; with a parent at X=0 the label starts at
            // -10.
            relativeLayout.Children.Add(day, Constraint.RelativeToParent((parent) => { return parent.X - 10; }), Constraint.RelativeToParent((parent) => { return parent.Y + 5; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // Width and height are left unconstrained, so the stack keeps its own size and is
            // centered. A 100-wide parent and a 40-wide stack give x = 50 - 20 = 30.
            relativeLayout.Children.Add(stackLayout, Constraint.RelativeToParent((p) => { return (p.Width / 2) - (stackLayout.Width / 2); }), Constraint.RelativeToParent((p) => { return (p.Height / 2) - (stackLayout.Height / 2); }), null, null);
            Utilities.UpdateConstraints(relativeLayout, stackLayout);
            
            outline = new ShapeView
            {
                ShapeType = ShapeType.Box,
                StrokeWidth = 3,
            };
            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the outline is 5 narrower and 7 shorter only on Android.
            relativeLayout.Children.Add(outline, Constraint.RelativeToParent((parent) => { return parent.X; }), Constraint.RelativeToParent((parent) => { return parent.Y; }), Constraint.RelativeToParent((parent) => { return parent.Width - Device.OnPlatform(0, 5, 0); }), Constraint.RelativeToParent((parent) => { return parent.Height - Device.OnPlatform(0, 7, 0); }));

            var c = new Card
            {
                Content = relativeLayout,
            };

            Content = c; 
        }

        /// <summary>
        /// The path is resolved against the inherited BindingContext. Calling this again replaces
        /// the label's earlier text binding.
        /// </summary>
        public void SetDateBinding(string bind)
        {
            date.SetBinding(Label.TextProperty, bind);
        }

        public void SetDayBinding(string bind)
        {
            day.SetBinding(Label.TextProperty, bind);
        }

        public void SetTotalAppsBinding(string bind)
        {
            num_appointments.SetBinding(Label.TextProperty, bind);
        }

        public void SetTotalNotesBinding(string bind)
        {
            num_notes.SetBinding(Label.TextProperty, bind);
        }

        public void SetOutlineColorBinding(string bind)
        {
            outline.SetBinding(ShapeView.StrokeColorProperty, bind);
        }

        /// <summary>
        /// The recognizer is added to the inner layout, not to this view. Each call adds another
        /// recognizer.
        /// </summary>
        public void SetGesture(GestureRecognizer gr)
        {
            relativeLayout.GestureRecognizers.Add(gr);
        }

        private static void OnIsClosedChanged(BindableObject obj, object oldValue, object newValue)
        {
            // For any other bindable type the cast yields null, and nothing changes.
            var sd = obj as ScheduleDayButton;

            if (sd != null)
            {
                // The two count labels and the closed label are shown in turn, never together. The
                // date and day labels stay visible in both states.
                if ((bool)newValue)
                {
                    sd.num_appointments.IsVisible = false;
                    sd.num_notes.IsVisible = false;
                    sd.closed.IsVisible = true;
                }
                else
                {
                    sd.num_appointments.IsVisible = true;
                    sd.num_notes.IsVisible = true;
                    sd.closed.IsVisible = false;
                }
            }
        }
    }
}
