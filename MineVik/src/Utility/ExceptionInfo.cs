using System;


namespace MineVik.Utility
{
	/// <summary>
	/// This class wraps information about an Exception. Used
	/// to centrally create consistent stack traces for local and
	/// client side remote serevr exception display.
	/// </summary>	
	public class ExceptionInfo
	{
        /// <summary>
        /// Creates an ExceptionInfo object instance.
        /// </summary>
	    public ExceptionInfo()
	    {
	        // The timestamp is taken when this object is created, in UTC, not when the exception
	        // was thrown. The strings start empty, so ToString prints no nulls unless a field is
	        // later set to null.
	        DateTimeUtc = DateTime.UtcNow;
	        ClassName = string.Empty;
	        MemberName = string.Empty;
	        DeviceName = string.Empty;
	        DeviceOS = string.Empty;
	        Exception = string.Empty;
	        Stack = string.Empty;
	    }

        /// <summary>
        /// Date/Time of the exception UTC
        /// </summary>
        public DateTime DateTimeUtc { get; set; }

        /// <summary>
        /// Optional - Class in which the error occurred
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Optional - Member on which the error occurred
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// Optional - Name of the device or reporting client
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Optional - Device operating system
        /// </summary>
        public string DeviceOS { get; set; }

        /// <summary>
        /// The exception's error message
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Optional - In full exception detail mode an additional stack trace 
        /// </summary>
        public string Stack { get; set; }

	    public override string ToString()
	    {
	        // DateTimeUtc is formatted with the current culture, so this text is meant for display
	        // rather than for parsing.
	        return string.Format("[ExceptionInfo: DateTimeUtc={0}, ClassName={1}, MemberName={2}, DeviceName={3}, DeviceOS={4}, Exception={5}, Stack={6}]", DateTimeUtc, ClassName, MemberName, DeviceName, DeviceOS, Exception, Stack);
	    }
	}
}
