/*
 * A billing party type with no members of its own beyond an empty constructor; its data comes from
 * Entity.
 */
using MineVik.DataModel.Core.BillingParties;
using MineVik.DataModel.Entities;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace MineVik.DataModel.BillingParties
{
    public class BillingParty : Entity, IBillingParty
    {
        public BillingParty()
        {
        }
    }
}
