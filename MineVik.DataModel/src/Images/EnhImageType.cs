/*
 * Image type region given as position and size, with optional horizontal and vertical guide line
 * lists.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Images
{
    public class EnhImageType
    {
        public int ImageDescripterId { get; set; }
        public string ImageTypeCode { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Both guide line lists start as null, so readers must test them before looping.
        /// </summary>
        public List<double> HorizontalGuideLines { get; set; }
        public List<double> VerticalGuideLines { get; set; }
    }
}
