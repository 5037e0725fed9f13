namespace CALSAVO.RemoteAgent.Common.Messages
{
	/// <summary>
	/// Only one real command; 999 is the shared fallback for invalid commands.
	/// </summary>
	public enum ProcessManagerCommandsEnum
	{
		/// <summary>
		/// Get the current running processes info
		/// </summary>
		GetProcessInfo = 0,

		/// <summary>
		/// For invalid commands or exceptions
		/// </summary>
		Unknown = 999
	}
}
