/*
 * Returns a new Doctor or StatisticItem on each call, typed as the Core.Doctors interfaces.
 */
namespace MineVik.DataModel.Doctors
{
    public class DataModelFactory
    {
        public static Core.Doctors.IDoctor GetDoctor()
        {
            return new Doctor();
        }

        public static Core.Doctors.IStatisticItem GetStatisticItem()
        {
            return new StatisticItem();
        }



    }
}
