/*
 * Sets up the base search for patients: it sets the entity type, then calls SetupRecent.
 */
using MineVik.DataModel.Core;
namespace MineVik.MineVik.ViewModels
{
	public class PatientSearchViewModel : BaseSearchViewModel
	{
		public PatientSearchViewModel () : base()
		{
			_EntityType = enumEntityType.Patient;

			SetupRecent ();
		}
	}
}
