/*
 * Adds a bindable over-scroll color, white by default, to the stock list view. The second
 * constructor passes a caching strategy to the base class, because the strategy is chosen when the
 * list is constructed.
 */
using Xamarin.Forms;
namespace MineVik.MobileShared.Views
{
    public class ExtendedListView : ListView
    {
        public static readonly BindableProperty OverScrollColorProperty =
            BindableProperty.Create(propertyName: "OverScrollColor", returnType: typeof(Color), 
                declaringType: typeof(ExtendedListView), defaultValue: Color.White);

        public Color OverScrollColor
        {
            get { return (Color)GetValue(OverScrollColorProperty); }
            set { SetValue(OverScrollColorProperty, value); }
        }

        public ExtendedListView()
        {
        }

        public ExtendedListView(ListViewCachingStrategy strat) : base(strat)
        {
        }
    }
}
