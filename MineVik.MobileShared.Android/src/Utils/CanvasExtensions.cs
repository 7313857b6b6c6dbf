using SkiaSharp;

namespace MineVik.MobileShared.Android.Utils
{
    public static class CanvasExtensions
    {
        /// <summary>
        /// Draws the bitmap into dest: stretched to it (Fill), at its own size (None), scaled to
        /// fit inside (Uniform) or to cover it (UniformToFill, clipped to dest), placed in dest by
        /// the two alignments.
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest, BitmapStretch stretch,
            BitmapAlignment horizontal, BitmapAlignment vertical, SKPaint paint = null)
        {
            if (stretch == BitmapStretch.Fill)
            {
                canvas.DrawBitmap(bitmap, dest, paint);
                return;
            }

            float scale = 1;
            if (stretch == BitmapStretch.Uniform)
                scale = System.Math.Min(dest.Width / bitmap.Width, dest.Height / bitmap.Height);
            else if (stretch == BitmapStretch.UniformToFill)
                scale = System.Math.Max(dest.Width / bitmap.Width, dest.Height / bitmap.Height);

            float width = bitmap.Width * scale, height = bitmap.Height * scale;
            float x = Align(horizontal, dest.Left, dest.Width, width);
            float y = Align(vertical, dest.Top, dest.Height, height);

            canvas.Save();
            canvas.ClipRect(dest);
            canvas.DrawBitmap(bitmap, new SKRect(x, y, x + width, y + height), paint);
            canvas.Restore();
        }

        static float Align(BitmapAlignment alignment, float start, float space, float size)
        {
            switch (alignment)
            {
                case BitmapAlignment.Center: return start + (space - size) / 2;
                case BitmapAlignment.End: return start + space - size;
                default: return start;
            }
        }
    }
}
