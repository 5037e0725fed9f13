namespace CALSAVO.RemoteAgent.Common.Messages
{
	/// <summary>
	/// Commands take 0 to 6 in declaration order, with Unknown fixed at 999 so new commands leave
	/// it unchanged.
	/// </summary>
	public enum RegistryCommandsEnum
	{
		/// <summary>
		/// Get value names from one or more keys paths
		/// </summary>
		GetValueNames = 0,

		/// <summary>
		/// Get values for a given keys, value names
		/// </summary>
		GetValue = 1,

		/// <summary>
		/// Get sub key names from one or more keys paths
		/// </summary>
		GetSubKeyNames = 2,

		/// <summary>
		/// Check if key exists
		/// </summary>
		IsKeyExists = 3,

		/// <summary>
		/// Get value names of a key, with whether it exists
		/// </summary>
		QueryValueNames = 4,

		/// <summary>
		/// Get sub key names of a key, with whether it exists
		/// </summary>
		QuerySubKeys = 5,

		/// <summary>
		/// Get a value as a string
		/// </summary>
		QueryValueAsString = 6,

		/// <summary>
		/// For invalid commands or exceptions
		/// </summary>
		Unknown = 999
	}
}
