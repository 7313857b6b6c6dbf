/*
 * Reports a model training status with a message and an optional job GUID.
 */
namespace MineVik.DataModel
{
    using System;

    public class ResponseMessage
    {
        public Guid? JobId { get; set; }
        public enumModelTrainingStatus TrainingStatus { get; set; }
        public string Message { get; set; }
    }
}
