/*
 * Lays out a caller-supplied label with a dropdown arrow at the top right and a thin
 * half-transparent white line just below the arrow, and turns taps on the layout into a Clicked
 * event. The label is changed in place to tail truncation and becomes a child of this layout.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class DropDownPicker : RelativeLayout
    {
        public event EventHandler<EventArgs> Clicked;
       
        public DropDownPicker(Label label)
        {
            WidthRequest = 1;

            BoxView line = new BoxView { Color = Color.White, Opacity = 0.5 };

            Image image = new Image
            {
                Source = "dropdown.png", WidthRequest = 13, HeightRequest = 13,
                Opacity = 0.5
            };

            label.LineBreakMode = LineBreakMode.TailTruncation;

            // The arrow's x is the parent width minus its 13-unit width, so a width of 300 places
            // it at 287, 5 units from the top.
            Children.Add(image,
                Constraint.RelativeToParent(p => p.Width - image.WidthRequest),
                Constraint.Constant(5));
            
            // The line starts at the arrow's Y plus its height request, 5 + 13 = 18, and is 2
            // units tall.
            Children.Add(line,
                Constraint.Constant(0),
                Constraint.RelativeToView(image, (Parent, sibling) => sibling.Y + sibling.HeightRequest),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.Constant(2));

            // The label's width leaves room for the arrow plus a platform margin from
            // Device.OnPlatform, taken in iOS, Android, Windows Phone order: 5, 10 or 0.
            Children.Add(label,
                Constraint.Constant(10),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width - image.WidthRequest - Device.OnPlatform<int>(5, 10, 0)),
                Constraint.Constant(20));      
                
            var tap = new TapGestureRecognizer();
            tap.Tapped += delegate 
            {
                Clicked(this, null);
            };

            GestureRecognizers.Add(tap);

            // This empty subscriber keeps Clicked non-null, so the tap handler's direct call
            // always has a delegate to invoke.
            Clicked += delegate(object sender, EventArgs e)
            {
            };
        }

    }
}
