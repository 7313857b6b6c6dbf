/*
 * Paints a two-color linear gradient behind a GradientView's children. The gradient runs top to
 * bottom, or left to right when Horizontal is set. The element is captured on first attach and
 * read on every draw.
 */
using System;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;

[assembly: ExportRenderer(typeof(GradientView), typeof(GradientViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class GradientViewRenderer : VisualElementRenderer<ContentView>
	{
		GradientView gradient_view;
		protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
		{
			base.OnElementChanged(e);
			// Only the first attachment, with no old element, captures the element; a later swap
			// returns early and keeps the earlier reference.
			if (e.OldElement != null || Element == null)
				return;

			try
			{
				gradient_view = e.NewElement as GradientView;


			}
			catch (Exception ex) { }

		}

		protected override void DispatchDraw(global::Android.Graphics.Canvas canvas)
		{
			if (!gradient_view.Horizontal)
			{
				// The gradient runs from StartColor at y=0 to EndColor at y=Height; Mirror tiling
				// only shows outside that span.
				var gradient = new global::Android.Graphics.LinearGradient(0, 0, 0, Height, gradient_view.StartColor.ToAndroid(), gradient_view.EndColor.ToAndroid(), global::Android.Graphics.Shader.TileMode.Mirror);
				var paint = new global::Android.Graphics.Paint() { Dither = true };
				paint.SetShader(gradient);
				// DrawPaint fills the whole canvas first, so base.DispatchDraw draws the children
				// on top of the gradient.
				canvas.DrawPaint(paint);
				base.DispatchDraw(canvas);
			}
			else
			{
				// Horizontal case: StartColor at x=0 to EndColor at x=Width.
				var gradient = new global::Android.Graphics.LinearGradient(0, 0, Width, 0, gradient_view.StartColor.ToAndroid(), gradient_view.EndColor.ToAndroid(), global::Android.Graphics.Shader.TileMode.Mirror);
				var paint = new global::Android.Graphics.Paint() { Dither = true };
				paint.SetShader(gradient);
				canvas.DrawPaint(paint);
				base.DispatchDraw(canvas);
			}

		}
	}
}
