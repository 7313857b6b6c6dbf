/*
 * Adds a color animation to any VisualElement. ColorTo blends each RGBA channel from one color to
 * another over a given time and passes every step to a callback. It runs under the name "ColorTo",
 * which CancelAnimation aborts, and returns a task that completes when the animation ends.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using Xamarin.Forms.Xaml;

namespace MineVik.MobileShared
{
	public static class ViewExtensions
	{
		public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
		{
			// Linear blend of each channel by t in 0..1: from black (0,0,0,1) to white, t = 0.5
			// gives (0.5,0.5,0.5,1).
			Func<double, Color> transform = (t) =>
				Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
							   fromColor.G + t * (toColor.G - fromColor.G),
							   fromColor.B + t * (toColor.B - fromColor.B),
							   fromColor.A + t * (toColor.A - fromColor.A));
			return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
		}

		public static void CancelAnimation(this VisualElement self)
		{
			self.AbortAnimation("ColorTo");
		}

		static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
		{
			easing = easing ?? Easing.Linear;

			var taskCompletionSource = new TaskCompletionSource<bool>();

			// Steps run every 16 ms. The finished callback's second argument, which reports
			// whether the animation was cancelled, becomes the task's result.
			element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));

			return taskCompletionSource.Task;
		}
	}
}
