using MineVik.DataModel.Entities;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// A patient relationship shown in the billing parties and relationships list; GroupType is the
    /// list group (BillingPartiesAndRelsViewModel.ReferralItemGroupType). The thumbnail comes from
    /// Relationship.
    /// </summary>
    public class BillingPartyReferralItem : Relationship
    {
        public int GroupType { get; set; }
    }
}
