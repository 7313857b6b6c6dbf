/*
 * Holds one patient's specialty record: IDs for the provider, location, assistant, status, recall
 * and treatment coordinator, plus several optional dates. Each date setter tags a DateTime of
 * Unspecified kind as Utc without shifting its ticks. It keeps Local and Utc values as given and
 * passes null through. Only EntryDate converts on read, returning UTC.
 */
namespace MineVik.DataModel.Specialties
{
    using System;
    using Newtonsoft.Json;

    public class DapiPatientSpecialty
    {
        private DateTime? _recallDate;
        private DateTime? _entryDate;
        private DateTime? _startDate;
        private DateTime? _estimatedCompletionDate;
        private DateTime? _newExamDate;
        private DateTime? _debandDate;

        public int SpecialtyId { get; set; }
        public Guid? ProviderId { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? AssistantId { get; set; }
        public Guid? PatientStatusId { get; set; }

        public bool HasRecall { get; set; }
        public DateTime? RecallDate
        {
            get => _recallDate;
            // Example: a value of 14:00 with Kind Unspecified is stored as 14:00 Utc. A Local
            // 14:00 is kept as Local and returned unchanged by this getter.
            set => _recallDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }
        public Guid? RecallAppointmentTypeId { get; set; }
        public Guid? RecallProviderId { get; set; }

        public Guid? TreatmentCoordinatorId { get; set; }
        public int? TreatmentMonths { get; set; }

        public DateTime? EntryDate
        {
            // ToUniversalTime leaves Utc values as they are and shifts Local ones by the machine's
            // offset, so a Local 09:00 at UTC+2 reads back as 07:00 Utc. The stored field keeps
            // its original kind.
            get => _entryDate?.ToUniversalTime();
            set => _entryDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }

        public DateTime? StartDate
        {
            get => _startDate;
            // Same rule as RecallDate; the getter returns the stored value without converting,
            // unlike EntryDate.
            set => _startDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }

        public DateTime? EstimatedCompletionDate
        {
            get => _estimatedCompletionDate;
            set => _estimatedCompletionDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }

        public DateTime? NewPatientExamDate
        {
            get => _newExamDate;
            set => _newExamDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }

        public DateTime? DebandDate
        {
            get => _debandDate;
            set => _debandDate = value == null ? value :
                (value.Value.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                    : value);
        }
    }
}
