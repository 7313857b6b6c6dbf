/*
 * A described decimal value; decimal keeps amounts exact in base ten.
 */
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Doctors;

namespace MineVik.DataModel.Core.Doctors
{
    public interface IStatisticItem
    {
        string Description { get; set; }
        decimal Value { get; set; }
    }
}
