/*
 * Creates a new BillingParty and returns it as IBillingParty.
 */
using MineVik.DataModel.Core.BillingParties;

namespace MineVik.DataModel.BillingParties
{
    public class DataModelFactory
    {
        public static IBillingParty GetBillingParty()
        {
            return new BillingParty();
        }
    }
}
