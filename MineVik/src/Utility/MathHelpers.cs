using System;

namespace MineVik.Utility
{
	public class MathHelpers
	{
		/// <summary>
		/// Returns the distance between two XY points on the plane
		/// </summary>
		/// <param name="x1">x1</param>
		/// <param name="y1">y1</param>
		/// <param name="x2">x2</param>
		/// <param name="y2">y2</param>
		/// <returns>The distance D = sqrt((x1-x2)^2 + (y1-y2)^2)</returns>
		public static float GetDistance(float x1, float y1, float x2, float y2)
		{
			try
			{
				// Example: (0,0) and (3,4) give 5. Very large differences give Infinity rather
				// than throwing.
				float x = x1 - x2;
				float y = y1 - y2;

				return (float)System.Math.Sqrt((x * x) + (y * y));
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return 0;
		}

		/// <summary>
		/// Gets the average of the passed values, or zero if invalid
		/// </summary>
		/// <param name="values">Values to average</param>
		/// <returns>Average of the values</returns>
		public static float GetAverage(params float[] values)
		{
			// Null or empty input returns 0. Example: 1, 2 and 6 give 3.
			float ret = 0;

			try
			{
				// Do we have anything to do?
				if ((values != null) && (values.Length > 0))
				{
					foreach (float val in values)
						ret += val;

					// The sum is taken before dividing, so very large values can reach Infinity.
					ret /= values.Length;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}

			return ret;
		}
	}
}
