/*
 * Base entity with identity, naming, address and default contact fields.
 */
using System;

using MineVik.DataModel.Entities;
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Entities
{
    public class Entity : IEntity
    {
        /// <summary>
        /// Starts with an empty Address, so Address is non-null until someone assigns null.
        /// </summary>
        private IAddress _Address = DataModelFactory.GetAddress();

        /// <summary>
        /// Defaults to empty text rather than null, and the same goes for the default email below.
        /// </summary>
        private string _DefaultPhoneNumber = string.Empty;

        private string _DefaultEmail = string.Empty;

        public string ID { get; set; }

        public string Name { get; set; }

        public string Called { get; set; }

        public string IndexName { get; set; }


        public IAddress Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        public DateTime BirthDate { get; set; }
        /// <summary>
        /// Stored separately from BirthDate; nothing here derives one from the other.
        /// </summary>
        public string BirthDateFormatted { get; set; }

        public string Gender { get; set; }

        public string DefaultPhoneNumber
        {
            get { return _DefaultPhoneNumber; }
            set { _DefaultPhoneNumber = value; }
        }

        public string DefaultEmail
        {
            get { return _DefaultEmail; }
            set { _DefaultEmail = value; }
        }

        public string OtherID { get; set; }
    }
}
