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
		Aquarium,
		Chat,
		FileOpen,
		// Names the deep links use for the members above.
		Appointments = Appointment,
		Questionnaires = Questionnaire,
		SharedDocs = SecureDocuments
	}
}
