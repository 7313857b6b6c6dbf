using MineVik.DataModel.Core;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    /// <summary>
    /// Search of billing parties, with the recent picks kept for billing parties.
    /// </summary>
    public class BillingPartySearchViewModel : BaseSearchViewModel
    {
        public BillingPartySearchViewModel() : base()
        {
            _EntityType = enumEntityType.BillingParty;
            SetupRecent();
        }
    }
}
