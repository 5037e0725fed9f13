namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests
{
	/// <summary>
	/// Commands take 0 to 3 in declaration order, with Unknown fixed at 999 so new commands leave
	/// it unchanged.
	/// </summary>
	public enum RegistryTasksEnum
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
		/// For invalid commands or exceptions
		/// </summary>
		Unknown = 999
	}
}
