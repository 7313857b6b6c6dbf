/*
 * Extends IImageInfo with a patient's other ID, a short timepoint code, an int image type and a
 * list of analyses.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Images
{
    public interface IImageInfo2 : IImageInfo
    {
        string PatientOtherID { get; set; }
        short TimepointCode { get; set; }
        int ImageType { get; set; }
        List<IAvailableAnalysis> Analyses { get; set; }        
    }
}
