namespace CALSAVO.RemoteAgent.Common.Messages
{
	/// <summary>
	/// One real command; Unknown at 999 covers invalid commands and exceptions.
	/// </summary>
	public enum WindowsEventLogCommandsEnum
	{
		/// <summary>
		/// Get EventLog events by given event IDs
		/// </summary>
		GetEventsByIDs = 0,

		/// <summary>
		/// For invalid commands or exceptions
		/// </summary>
		Unknown = 999
	}
}
