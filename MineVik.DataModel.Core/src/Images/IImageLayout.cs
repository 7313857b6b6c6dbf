/*
 * A named layout holding a list of ILayoutImage placements.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Images
{
    public interface IImageLayout
    {
        string Name { get; set; }
        List<ILayoutImage> LayoutImages { get; set; }
    }
}
