/*
 * Base Android renderer for Xamarin.Forms Entry, which BorderedEntryRenderer and
 * ExtendedEntryRenderer extend; this part passes the context to EntryRenderer and leaves element
 * setup to the base.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Java.Lang;
using Android.Views;

namespace MineVik.MobileShared.Android.Renderers
{
    public partial class BaseEntryRenderer : EntryRenderer
    {
        public BaseEntryRenderer(Context context) : base(context) { }
        
        private int _defaultLabelFor = global::Android.Resource.Id.Empty;

        /// <summary>
        /// Subclasses call this first so the native control exists before they style it.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
        }
    }
}
