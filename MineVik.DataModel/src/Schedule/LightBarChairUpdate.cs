/*
 * Holds light bar settings for one chair, keyed by a non-nullable ChairId; every other property is
 * nullable and may be left unset.
 */
namespace MineVik.DataModel.Schedule
{
	public class LightBarChairUpdate
	{
		public System.Guid ChairId { get; set; }
		public System.Guid? LightBarStatusId { get; set; }
		public System.Guid? AssistantId { get; set; }
		public System.Guid? ProviderId { get; set; }
		public Color? Color { get; set; }
		public bool? Flash { get; set; }
		public int? PriorityNumber { get; set; }
	}
}
