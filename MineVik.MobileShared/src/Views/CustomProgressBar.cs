/*
 * Extends the stock progress bar with three bindable styling values: the color of the filled part,
 * the color of the track behind it, and the track height. The class adds no drawing or logic of
 * its own. Each value is only stored and read through the bindable-property system, so a binding,
 * style or XAML attribute can set it like any built-in property.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class CustomProgressBar : ProgressBar
    {
        #region Properties
        /// <summary>
        /// Blue until set. No change callback is registered, so setting it only stores the value
        /// and raises the usual property-changed notification.
        /// </summary>
        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(
                propertyName: "ProgressColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomProgressBar),
                defaultValue: Color.Blue);

        public Color ProgressColor
        {
            get { return (Color)GetValue(ProgressColorProperty); }
            set { SetValue(ProgressColorProperty, value); }
        }

        public static readonly BindableProperty TrackColorProperty =
            BindableProperty.Create(
                propertyName: "TrackColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomProgressBar),
                defaultValue: Color.Gray);

        public Color TrackColor
        {
            get { return (Color)GetValue (TrackColorProperty); }
            set { SetValue (TrackColorProperty, value); }
        }

        /// <summary>
        /// Track height, 2 unless set. Nothing here checks the value, so zero or a negative number
        /// is stored as given.
        /// </summary>
        public static readonly BindableProperty TrackHeightProperty =
            BindableProperty.Create(
                propertyName: "TrackHeight",
                returnType: typeof(double),
                declaringType: typeof(CustomProgressBar),
                defaultValue: 2d);

        public double TrackHeight
        {
            get { return (double)GetValue (TrackHeightProperty); }
            set { SetValue (TrackHeightProperty, value); }
        }
        #endregion

        #region Constructor
        public CustomProgressBar()
        {
        }
        #endregion
    }
}
