/*
 * Pairs a chair id and an optional light bar status id with one boolean Result flag.
 */
namespace MineVik.DataModel.Schedule
{
	public class UpdateChairResult
	{
		public System.Guid ChairId;
		public System.Guid? LightBarStatusId;
		public bool Result;
	}
}
