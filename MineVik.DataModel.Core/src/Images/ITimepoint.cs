/*
 * A timepoint with a short Code, a description and a date, a separately set formatted date string,
 * and its list of images.
 */
using System;
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Images
{
    public interface ITimepoint
    {
        string ID { get; set; }
        short Code { get; set; }
        string Description { get; set; }
        DateTime DateTime { get; set; }
        string DateTimeFormatted { get; set; }
        List<IPatientTimepointImage> Images { get; set; }
    }
}
