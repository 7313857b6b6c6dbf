/*
 * Renders ExtendedListView on Android and tints the native list's overscroll glow with the
 * element's OverScrollColor. OnElementChanged caches the typed element, and OnAttachedToWindow
 * later reads its color and hands it to BrandGlowEffect before the base attach runs, so the
 * element must already be set by then. On API 21 and later the glow objects stored in
 * AbsListView's private fields are replaced through JNI. On older versions the platform's
 * overscroll drawables are tinted instead.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MineVik.MobileShared.Views;
using Java.Lang;
using Exception = System.Exception;

[assembly: ExportRenderer(typeof(ExtendedListView), typeof(MineVik.MobileShared.Android.Renderers.ExtendedListViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedListViewRenderer : ListViewRenderer
	{
		/// <summary>
		/// Typed element cached by OnElementChanged and read when the view is attached to a window.
		/// </summary>
		private ExtendedListView elv = null;

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
		{
			base.OnElementChanged(e);
			if (Element != null)
			{
				elv = (ExtendedListView)Element;
			}

		}

		protected override void OnAttachedToWindow()
		{
			BrandGlowEffect(Context, Control, elv.OverScrollColor.ToAndroid());
			base.OnAttachedToWindow();
		}

		private static void BrandGlowEffect(Context context, global::Android.Widget.ListView control, global::Android.Graphics.Color brandColor)
		{
			try
			{
				// API 21 (Lollipop) is where EdgeEffect.SetColor exists; the return at the end of
				// this branch means the older drawable path runs only below 21.
				if ((int)Build.VERSION.SdkInt >= 21)
				{
					//How to modify the Edge effect for navigating the ListView entires when list is larger then the screen
					//http://stackoverflow.com/questions/27294406/change-the-edge-effect-color-of-a-listview-is-it-possible
					var edgeGlowDrawableTop = new EdgeEffect(context);
					edgeGlowDrawableTop.SetColor(brandColor);
					var edgeGlowDrawableBottom = new EdgeEffect(context);
					edgeGlowDrawableBottom.SetColor(brandColor);

					// The fields are looked up by name and JNI type signature on AbsListView, the
					// class that declares them; an exception from the lookup or the assignment is
					// swallowed by the empty catch, and the default glow stays.
					IntPtr absListViewClass = JNIEnv.FindClass(typeof(AbsListView));
					IntPtr mEdgeGlowTopField = JNIEnv.GetFieldID(absListViewClass, "mEdgeGlowTop", "Landroid/widget/EdgeEffect;");
					JNIEnv.SetField(control.Handle, mEdgeGlowTopField, edgeGlowDrawableTop.Handle);
					IntPtr mEdgeGlowBottomField = JNIEnv.GetFieldID(absListViewClass, "mEdgeGlowBottom", "Landroid/widget/EdgeEffect;");
					JNIEnv.SetField(control.Handle, mEdgeGlowBottomField, edgeGlowDrawableBottom.Handle);
					return;
				}

				// Below API 21 the framework's glow and edge drawables are found by name and
				// recolored with SrcIn, which keeps each drawable's alpha shape but replaces its
				// color.
				int glowDrawableId = context.Resources.GetIdentifier("overscroll_glow", "drawable", "android");
				global::Android.Graphics.Drawables.Drawable androidGlow = context.Resources.GetDrawable(glowDrawableId);
				androidGlow.SetColorFilter(brandColor, PorterDuff.Mode.SrcIn);

				int edgeDrawableId = context.Resources.GetIdentifier("overscroll_edge", "drawable", "android");
				global::Android.Graphics.Drawables.Drawable androidEdge = context.Resources.GetDrawable(edgeDrawableId);
				androidEdge.SetColorFilter(brandColor, PorterDuff.Mode.SrcIn);
			}
			catch { }

		}
	}
}
