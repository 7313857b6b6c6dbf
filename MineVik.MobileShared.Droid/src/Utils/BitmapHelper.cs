/*
 * Enumerations describing how a bitmap is stretched into a target area and aligned within it.
 */
using Android.Graphics;
using Android.Widget;

namespace MineVik.MobileShared.Droid.Utils
{
    public enum BitmapStretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
        /// <summary>
        /// The aliases share the values of Uniform and UniformToFill, so they compare equal to
        /// them.
        /// </summary>
        AspectFit = Uniform,
        AspectFill = UniformToFill
    }

    public enum BitmapAlignment
    {
        Start,
        Center,
        End
    }
}
