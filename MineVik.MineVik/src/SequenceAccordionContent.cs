/*
 * Bindable view that shows a list as a padded vertical stack of grey labels. It rebuilds every
 * label whenever the Items property is given a new value.
 */
using System.Collections;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class SequenceAccordionContent : ContentView 
    {
        public SequenceAccordionContent ()
        {
            layout = new StackLayout () { Spacing =  10 };
            layout.Padding = 15;
            this.Content = layout;
        }

        /// <summary>
        /// ItemsChanged is the property-changed callback. It runs when Items is reassigned, not
        /// when entries are added to or removed from the same list.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create (
                    "Items",
                    typeof (IList),
                    typeof (SequenceAccordionContent),
                    default (IList),
                    BindingMode.OneWay,
                    null,
                    ItemsChanged
                );

        private StackLayout layout;

        public IList Items {
            get {
                return (IList)GetValue (ItemsProperty);
            }
            set {
                SetValue (ItemsProperty, value);
            }
        }

        private static void ItemsChanged (BindableObject bindable, object oldValue, object newValue)
        {
            SequenceAccordionContent view = bindable as SequenceAccordionContent;

            if (view != null) {
                // Old labels are cleared first, so a null Items leaves the stack empty.
                view.layout.Children.Clear ();
                if (view.Items == null)
                    return;
                // Each entry is cast to string, so a non-string entry throws InvalidCastException.
                // A list of three strings, for example, yields three half-transparent black
                // labels.
                foreach (var item in view.Items) {
                    var label = new Label {
                        Text = (string)item,
                        TextColor = Color.Black.MultiplyAlpha (0.5),
                        FontSize = 16
                    };

                    view.layout.Children.Add (label);
                }
            }
        }
    }
}
