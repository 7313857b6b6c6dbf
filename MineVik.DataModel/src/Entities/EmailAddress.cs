/*
 * Wraps a single email address string.
 */
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Entities
{
    public class EmailAddress : IEmailAddress
    {
        public string Address { get; set; }
    }
}
