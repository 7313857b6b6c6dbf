using MineVik.DataModel.Core.Persons;

namespace MineVik.DataModel.Persons
{
    public class DataModelFactory
    {
        /// <summary>
        /// Returns a new Person on every call.
        /// </summary>
        public static IPerson GetPerson()
        {
            return new Person();
        }
    }
}
