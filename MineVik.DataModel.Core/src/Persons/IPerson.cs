using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Core.Persons
{
    /// <summary>
    /// A person entity; loaded through the shared entity loader.
    /// </summary>
    public interface IPerson : IEntity
    {
    }
}
