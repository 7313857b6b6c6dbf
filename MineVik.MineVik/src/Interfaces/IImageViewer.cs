/*
 * Shows one patient image among a list, optionally adding history, or a tooth chart by ID.
 */
using MineVik.DataModel.Core.Images;
using System;
using System.Collections.Generic;

namespace MineVik.MineVik.Interfaces
{
    public interface IImageViewer
    {
		void ShowPatientImage(IPatientTimepointImage image, List<IPatientTimepointImage> images, bool addHistory);
		void ShowToothChart(String id);
	}
}
