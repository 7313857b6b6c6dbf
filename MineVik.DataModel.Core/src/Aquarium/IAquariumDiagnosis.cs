/*
 * Contract for a diagnosis record that points to its presentations and treatments by ID strings,
 * not by object.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumDiagnosis
    {
        string ID { get; set; }
        string Name { get; set; }
        List<string> PresentationIDs { get; set; }
        List<string> TreatmentIDs { get; set; }
    }
}
