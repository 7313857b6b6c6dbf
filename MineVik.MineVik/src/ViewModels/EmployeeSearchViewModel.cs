/*
 * Specializes the shared search view model for employees by setting the entity type before
 * SetupRecent runs.
 */
using MineVik.DataModel.Core;
using MineVik.MobileShared;

namespace MineVik.MineVik.ViewModels
{
    public class EmployeeSearchViewModel : BaseSearchViewModel
    {
        public EmployeeSearchViewModel() : 
            base()
        {
            _EntityType = enumEntityType.Employee;
            SetupRecent();
        }
    }
}
