/*
 * A named capture sequence that lists image types as ints in list order.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Images
{
    public interface ICaptureSequence
    {
        int ID { get; set; }
        string name { get; set; }
        List<int> ImageTypes { get; set; }
    }
}
