/*
 * A named, described treatment card layout with an Index and its ordered list of field
 * definitions.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardLayout
    {
        string ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        int Index { get; set; }
        List<ITreatmentCardField> Fields { get; set; }
    }
}
