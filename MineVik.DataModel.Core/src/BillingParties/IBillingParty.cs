using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Core.BillingParties
{
    /// <summary>
    /// A billing party entity; loaded through the shared entity loader.
    /// </summary>
    public interface IBillingParty : IEntity
    {
    }
}
