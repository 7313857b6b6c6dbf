using MineVik.DataModel.Core.Persons;
using MineVik.DataModel.Entities;

namespace MineVik.DataModel.Persons
{
    /// <summary>
    /// A person who is neither patient nor doctor; everything comes from Entity.
    /// </summary>
    public class Person : Entity, IPerson
    {
    }
}
