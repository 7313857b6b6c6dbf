namespace MineVik.MineVik.Models
{
	/// <summary>
	/// Kind of incoming push notification, used to choose where it leads.
	/// </summary>
	public enum PushNotificationType
	{
		General,
		News,
		Media,
		Appointment,
		Questionnaire,
		SecureDocuments,
		Aquarium
	}
}
