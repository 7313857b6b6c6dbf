using System.Xml.Serialization;
using MineVik.DataModel.Core.Images;

namespace MineVik.DataModel.Images
{
    /// <summary>
    /// An analysis that can be run on an image, known by its name; ImageInfo2 reads and writes it
    /// as an AvailableAnalysis element.
    /// </summary>
    public class AvailableAnalysis : IAvailableAnalysis
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
