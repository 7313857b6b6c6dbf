/*
 * Draws a round call button: a circle shape that fills the view, with a half-transparent phone
 * icon centred on top at 1/1.3 of the view's size (about 77%). Both sit in a RelativeLayout whose
 * constraints take their values from the parent's size, so the button follows whatever size it is
 * given.
 */
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class CallButton : ContentView
    {
        public CallButton()
        {
            var shape = new ShapeView()
            {
                Color = Color.FromHex(MineVik.Resources.Colors.call_btn_color),
                ShapeType = global::MineVik.MobileShared.Views.ShapeType.Circle,
                StrokeWidth = 0.5f,
                StrokeColor = Color.Gray,
            };

            // Half opacity lets the circle's colour show through the icon.
            var image = new Image()
            {
                Source = "ic_phone.png",
                Opacity = 0.5
            };


            var layout = new RelativeLayout();

            // The circle starts at the origin and takes the parent's full width and height.
            layout.Children.Add(shape,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

            // Each offset is half the circle's size minus half the icon's size, which centres the
            // icon. For a 52x52 button the icon is 40x40 and sits at 26 - 20 = 6 on each axis.
            layout.Children.Add(image,
                Constraint.RelativeToView(shape, (parent, sibling) =>
                {
                    return sibling.Width / 2 - (parent.Width / 1.3) / 2;
                }),
                Constraint.RelativeToView(shape, (parent, sibling) =>
                {
                    return sibling.Height / 2 - (parent.Height / 1.3) / 2;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width / 1.3;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height / 1.3;
                }));


            Content = layout;
        }
    }
}
