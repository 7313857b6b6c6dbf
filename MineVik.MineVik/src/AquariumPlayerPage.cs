/*
 * Full-screen page that holds a list of aquarium presentations and reports playback through two
 * events: one raised for each presentation as it starts playing, and one raised after Finish pops
 * the page off the navigation stack.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Aquarium;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class AquariumPlayerPage : BaseContentPage
	{
		public event EventHandler<EventArgs> PresentationsFinishedPlaying;
		public event EventHandler<ContentEventArgs> PlayingPresentation;

		public List<AquariumPresentation> Presentations;

		public AquariumPlayerPage(List<AquariumPresentation> presentations)
		{
			Title = Strings.title_aquarium_player;
			HideNavBar = true;
			Presentations = presentations;
			BackgroundColor = Color.FromHex(Colors.aquarium_bg);
		}

		/// <summary>
		/// The finished event fires only after the pop completes, so handlers run once the page is
		/// off the stack.
		/// </summary>
		public async void Finish()
		{
			await Navigation.PopAsync();
			OnPresentationsFinishedPlaying();
		}

		public void OnPlayingPresentation(AquariumPresentation presentation)
		{
			if (PlayingPresentation != null)
				PlayingPresentation(this, new ContentEventArgs() { Content = presentation });
		}

		void OnPresentationsFinishedPlaying()
		{
			if (PresentationsFinishedPlaying != null)
				PresentationsFinishedPlaying(this, EventArgs.Empty);
		}
	}
}
