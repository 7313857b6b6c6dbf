/*
 * Colors the overscroll glow of an ExtendedListView with its OverScrollColor. The element is
 * cached when attached, and the color is applied when the native list reaches the window. On API
 * 21 and later, freshly tinted EdgeEffect objects are put into the list's top and bottom glow
 * fields through JNI. On older versions, the framework's overscroll glow and edge drawables are
 * tinted instead. A failure in either path is swallowed, leaving the default glow.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Java.Lang;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedListView), typeof(ExtendedListViewRenderer))]
namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedListViewRenderer : ListViewRenderer
    {
        private ExtendedListView elv;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (Element != null)
            {
                // Kept for OnAttachedToWindow, which reads OverScrollColor from it; the cast
                // expects an ExtendedListView.
                elv = (ExtendedListView)Element;
            }
        }

        protected override void OnAttachedToWindow()
        {
            // The color is applied before the base call, every time the control is attached to a
            // window.
            BrandGlowEffect(Context, Control, elv.OverScrollColor.ToAndroid());
            base.OnAttachedToWindow();
        }

        private static void BrandGlowEffect(Android.Content.Context context, Android.Widget.ListView control, Android.Graphics.Color brandColor)
        {
            try
            {
                //glow
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    // Two separate EdgeEffect instances are made, one for the top field and one
                    // for the bottom, both tinted with the same color.
                    EdgeEffect glowEdge = new EdgeEffect(context);
                    glowEdge.SetColor(brandColor);
                    EdgeEffect rightGlowEdge = new EdgeEffect(context);
                    rightGlowEdge.SetColor(brandColor);

                    try
                    {
                        //set top glow
                        var absListViewClassRef = JNIEnv.FindClass(typeof(AbsListView));
                        // mEdgeGlowTop and mEdgeGlowBottom are AbsListView fields reached by name
                        // and type signature. If either lookup or set fails, the inner catch ends
                        // the attempt quietly.
                        IntPtr field_mEdgeGlowTop_effect = JNIEnv.GetFieldID(absListViewClassRef, "mEdgeGlowTop", "Landroid/widget/EdgeEffect;");
                        JNIEnv.SetField(control.Handle, field_mEdgeGlowTop_effect, glowEdge.Handle);

                        //set bottom glow
                        var p = JNIEnv.GetFieldID(absListViewClassRef, "mEdgeGlowBottom", "Landroid/widget/EdgeEffect;");
                        JNIEnv.SetField(control.Handle, p, rightGlowEdge.Handle);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                    // Looks up the drawables by name in the android package and tints them with
                    // SrcIn, so they take the brand color inside their own alpha shape.
                    var edgeGlow = context.Resources.GetIdentifier("overscroll_glow", "drawable", "android");
                    var drawableGlow = context.Resources.GetDrawable(edgeGlow);
                    drawableGlow.SetColorFilter(brandColor, PorterDuff.Mode.SrcIn);

                    var edge = context.Resources.GetIdentifier("overscroll_edge", "drawable", "android");
                    var drawableEdge = context.Resources.GetDrawable(edge);
                    drawableEdge.SetColorFilter(brandColor, PorterDuff.Mode.SrcIn);
                }
            }
            catch
            {

            }
        }
    }
}
