namespace MineVik.VoiceCommand.DataModel.Core
{
    /// <summary>
    /// The two values posted to the server for every voice command.
    /// </summary>
    public interface IVoiceCommand
    {
        /// <summary>
        /// Gets or sets the command type.
        /// </summary>
        enumVoiceCommandType CommandType { get; set; }

        /// <summary>
        /// command Parameters
        /// </summary>
        string Parameters { get; set; }
    }
}
