/*
 * Factories for the entity sub-objects, plus an entity factory that dispatches on the entity type
 * to each area's own factory, and the postal Address model.
 */
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Entities
{
    public class DataModelFactory
    {
        public static IRelationship GetRelationship()
        {
            return new Relationship();
        }

        public static IAddress GetAddress()
        {
            return new Address();
        }

        public static IPhoneNumber GetPhoneNumber()
        {
            return new PhoneNumber();
        }

        public static IPhoneNumber2 GetPhoneNumber2()
        {
            return new PhoneNumber2();
        }

        public static IEmailAddress GetEmailAddress()
        {
            return new EmailAddress();
        }

        public static IHistory GetHistory()
        {
            return new History();
        }

        /// <summary>
        /// Returns null for any type without a case here, for example enumEntityType.Relation, so
        /// callers must check the result.
        /// </summary>
        public static IEntity GetEntity(Core.enumEntityType type)
        {
            IEntity Entity = null;

            switch (type)
            {
                case Core.enumEntityType.Patient:
                    Entity = Patients.DataModelFactory.GetPatient();
                    break;
                case Core.enumEntityType.BillingParty:
                    Entity = BillingParties.DataModelFactory.GetBillingParty();
                    break;
                case Core.enumEntityType.Doctor:
                    Entity = Doctors.DataModelFactory.GetDoctor();
                    break;
                case Core.enumEntityType.Employee:
                    Entity = Employees.DataModelFactory.GetEmployee();
                    break;
                case Core.enumEntityType.Person:
                    Entity = Persons.DataModelFactory.GetPerson();
                    break;
            }

            return Entity;
        }
    }

    public class Address : IAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }

        public override string ToString()
        {
            // Gives two lines, e.g. "1 Main St\r\nSpringfield, IL 62701"; Country is left out, and
            // null parts become empty text.
            return Street + "\r\n" + City + ", " + State + " " + PostalCode;
        }
    }
}
