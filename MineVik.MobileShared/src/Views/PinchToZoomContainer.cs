using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	public class PinchToZoomContainer : ContentView
	{
		double startScale;
		double currentScale;

		public PinchToZoomContainer()
		{
			var pinchGesture = new PinchGestureRecognizer();
			pinchGesture.PinchUpdated += OnPinchUpdated;
			GestureRecognizers.Add(pinchGesture);
		}

		void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			if (e.Status == GestureStatus.Started)
			{
				// Store the current scale factor applied to the wrapped user interface element.
				startScale = Content.Scale;
				currentScale = startScale;
			}

			if (e.Status == GestureStatus.Running)
			{
				// Calculate the scale factor to be applied.
				currentScale += (e.Scale - 1) * startScale;
				// Never shrinks below original size.
				currentScale = Math.Max(1, currentScale);

				// Translation is cleared so the content scales in place.
				Content.TranslationX = 0;
				Content.TranslationY = 0;

				// Apply scale factor
				Content.Scale = currentScale;
			}
		}

	}
}
