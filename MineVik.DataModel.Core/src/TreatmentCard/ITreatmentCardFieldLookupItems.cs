/*
 * A list of lookup items that also carries an IsLoaded flag.
 */
using System.Collections.Generic;

namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardFieldLookupItems : IList<ITreatmentCardFieldLookupItem>
    {
        bool IsLoaded { get; set; }
    }
}
