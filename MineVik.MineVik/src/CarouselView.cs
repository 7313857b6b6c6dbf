/*
 * Wraps the carousel plugin control so that each PositionSelected notification is raised again as
 * an Appearing event, and lets callers detach every Appearing handler at once through ClearEvents.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;

namespace MineVik.MineVik
{
	public class CarouselView : CarouselViewControl
	{
		public event EventHandler<EventArgs> Appearing;

		public CarouselView()
		{
            this.PositionSelected += (sender, e) => 
			{
				OnAppearing();
		  	};
		}

		private void OnAppearing()
		{
			if(Appearing != null)
			{
				Appearing(this, EventArgs.Empty);
			}
		}

		public void ClearEvents()
		{
			if (Appearing != null)
			{
				// GetInvocationList returns a separate array, so handlers can be removed one by
				// one while the event field itself changes.
				foreach (Delegate del in Appearing.GetInvocationList())
				{
					Appearing -= del as EventHandler<EventArgs>;
				}
			}
		}
	}
}
