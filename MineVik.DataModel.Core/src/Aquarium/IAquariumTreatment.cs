/*
 * A named treatment that lists its presentations by ID string.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumTreatment
    {
        string ID { get; set; }
        string Name { get; set; }
        List<string> PresentationIDs { get; set; }
    }
}
