/*
 * Named sequence record whose ImageTypes list of ints stays null until assigned.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Images
{
    public class ImageSequence
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<int> ImageTypes { get; set; }
    }
}
