/*
 * Plays a list of presentation media, optionally for a patient ID.
 */
using MineVik.DataModel.Aquarium;
using System;
using System.Collections.Generic;



namespace MineVik.MineVik.Interfaces
{
	public interface IAquariumPlayer
	{
		void PlayVideo(List<AquariumPresentation> media, String patID = null);
	}
}
