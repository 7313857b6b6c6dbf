/*
 * Sets up the base search for doctors: it sets the entity type, then calls SetupRecent.
 */
using MineVik.DataModel.Core;

namespace MineVik.MineVik.ViewModels
{
	public class DoctorSearchViewModel : BaseSearchViewModel
	{

		public DoctorSearchViewModel () : base()
		{
			_EntityType = enumEntityType.Doctor;
			SetupRecent ();
		}
	}
}
