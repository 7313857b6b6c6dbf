using System;
using Android.App;
using Android.Util;
using Android.Graphics;

namespace MineVik.Utility
{
	public class GraphicsHelpers
	{
		/// <summary>
		/// Gets device display width
		/// </summary>
		/// <param name="act">Activity</param>
		/// <returns>Returns the display width as an integer</returns>
		public static int GetDisplayWidth(Activity act)
		{
			// If GetMetrics throws, the untouched metrics are returned, so the caller gets 0
			// rather than an exception.
			DisplayMetrics metricsB = new DisplayMetrics();

			try
			{
				act.WindowManager.DefaultDisplay.GetMetrics(metricsB);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return metricsB.WidthPixels;
		}
		/// <summary>
		/// Gets device display height
		/// </summary>
		/// <param name="act">Activity</param>
		/// <returns>Returns the display height as an integer</returns>
		public static int GetDisplayHeight(Activity act)
		{
			DisplayMetrics metricsB = new DisplayMetrics();

			try
			{
				act.WindowManager.DefaultDisplay.GetMetrics(metricsB);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return metricsB.HeightPixels;
		}
		/// <summary>
		/// Gets center point between two other points
		/// </summary>
		/// <param name="pt1">Point 1</param>
		/// <param name="pt2">Point 2</param>
		/// <returns>Returns a new point</returns>
		public static PointF GetMidPoint(PointF pt1, PointF pt2)
		{
			// Averages the X and Y coordinates separately; for example (0,0) and (4,2) give (2,1).
			return new PointF(MathHelpers.GetAverage(new float[] { pt1.X, pt2.X }), MathHelpers.GetAverage(new float[] { pt1.Y, pt2.Y }));
		}

		/// <summary>
		/// Gets delta distance between two points
		/// </summary>
		/// <param name="pt1">Point 1</param>
		/// <param name="pt2">Point 2</param>
		/// <returns>Returns a float representing the delta distance between two points</returns>
		public static float GetDistance(PointF pt1, PointF pt2)
		{
			return MathHelpers.GetDistance(pt1.X, pt1.Y, pt2.X, pt2.Y);
		}

		/// <summary>
		/// Get rounded corner bitmap
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="pixels">amount of rounding off corner</param>
		/// <returns></returns>
		public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels) 
		{
			// The output is always ARGB_8888 so the rounded corners can hold transparent pixels,
			// whatever the input format.
			Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
		    Canvas canvas = new Canvas(output);
		 
		    int color = unchecked((int)0xff424242);
			Paint paint = new Paint();
			Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
		    RectF rectF = new RectF(rect);
		    float roundPx = pixels; 
		     
		    paint.AntiAlias = true;
		    // Clears the canvas to fully transparent before the mask is drawn.
		    canvas.DrawARGB(0, 0, 0, 0); 
		    paint.Color = new Color(color);
		    // Draws an opaque rounded rectangle as a mask; only its alpha matters, since SrcIn
		    // keeps source pixels where the mask is opaque.
		    canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);

			// The transfer mode must be set after the mask is drawn and before the bitmap, or the
			// image would not be clipped to the mask.
			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
		    canvas.DrawBitmap(bitmap, rect, rect, paint); 
		 
		    return output;
		}
	}
}
