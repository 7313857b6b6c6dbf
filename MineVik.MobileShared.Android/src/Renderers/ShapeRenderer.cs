/*
 * Renders a ShapeView through a native Shape view built from the screen density, the context and
 * the element. A new Shape is built on first attach and again on every property change of the
 * element.
 */
using System.ComponentModel;

using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Utils;
using MineVik.MobileShared.Views;
using Android.Graphics.Drawables;
using Xamarin.Forms.Shapes;


namespace MineVik.MobileShared.Android.Renderers
{
	public class ShapeRenderer : ViewRenderer<ShapeView, Shape>
	{
		public ShapeRenderer()
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<ShapeView> e)
		{
			base.OnElementChanged(e);
			// Only the first attachment builds a control; a later element swap returns early and
			// keeps the existing one.
			if (e.OldElement != null || Element == null)
			{
				return;
			}
			SetNativeControl(new Shape(this.Resources.DisplayMetrics.Density, Context) { ShapeView = Element });
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (Element == null || Control == null)
			{
				return;
			}

			try
			{
				// Any property change replaces the native control with a fresh Shape; exceptions
				// from building or installing it are swallowed.
				SetNativeControl(new Shape(this.Resources.DisplayMetrics.Density, Context) { ShapeView = Element });
			}
			catch
			{
			}
		}
	}
}
