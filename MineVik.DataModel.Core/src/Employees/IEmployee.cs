using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Core.Employees
{
    /// <summary>
    /// A employee entity; loaded through the shared entity loader.
    /// </summary>
    public interface IEmployee : IEntity
    {
    }
}
