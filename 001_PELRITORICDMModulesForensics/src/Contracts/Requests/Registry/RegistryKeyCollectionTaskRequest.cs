/*
 * Settable data for a registry collection task: a timeout in seconds, a hive as an integer, the
 * key paths to read, and the operation kind.
 */
using System;
using System.Collections.Generic;

using PELRITOR.ICDM.Modules.Forensics.Logic.Registry;


namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.Registry
{
	public class RegistryKeyCollectionTaskRequest
	{
		public Int32 TimeOutSeconds { get; set; }
		public Int32 Hive { get; set; }
		public IEnumerable<String> RegistryKeyPaths { get; set; }
		public OperationType OperationType { get; set; }
	}
}
