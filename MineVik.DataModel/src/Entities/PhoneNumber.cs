/*
 * Phone number entry with a position and a label.
 */
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Entities
{
    public class PhoneNumber : IPhoneNumber
    {
        public int Index { get; set; }

        public string Description { get; set; }

        public string Number { get; set; }
    }
}
