/*
 * Defines the JSON shapes of forensics batch requests and responses, mapped through Newtonsoft
 * attributes. A request holds a command id and a Commands object with an array of batches, each
 * listing jobs, plus optional params. Each response batch carries a name, timing, an error flag
 * and per-job results.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PELRITOR.ICDM.Modules.Contracts
{
	#region Request
	[JsonObject]
	public class ForensicsBatchRequestSchema
	{
		[JsonProperty( "command_uid" )]
		public string command_uid { get; set; }

		[JsonProperty( "commands" )]
		public Commands commands { get; set; }
	}

	[JsonObject]
	public class Commands
	{
		[JsonProperty( "Batch" )]
		public Batch[] Batch { get; set; }

		[JsonProperty( "Params" )]
		public BatchParams Params { get; set; }
	}

	[JsonObject]
	public class Batch
	{
		/// <summary>
		/// The C# name differs from the JSON key, and serialization uses the attribute key
		/// "JobName".
		/// </summary>
		[JsonProperty( "JobName" )]
		public string ModuleTaskBatchName { get; set; }

		[JsonProperty( "Job" )]
		public Job[] ModuleTasks { get; set; }
	}

	[JsonObject]
	public class Job
	{
		[JsonProperty( "TaskId" )]
		public string TaskId { get; set; }

		[JsonProperty( "TypeName" )]
		public string TypeName { get; set; }

		/// <summary>
		/// Kept as a raw JToken so each job type can read its own payload shape.
		/// </summary>
		[JsonProperty( "Data" )]
		public JToken Data { get; set; }
	}

	[JsonObject]
	public class BatchParams
	{
		/// <summary>
		/// Nullable, so a missing MaxTotalSize stays null instead of becoming zero.
		/// </summary>
		[JsonProperty( "MaxTotalSize" )]
		public long? MaxTotalSize { get; set; }
	}
	
	#endregion
	
	#region Response
	[JsonObject]
	public class ForensicsBatchResponseSchema
	{
		[JsonProperty( "ForensicsRequestId" )]
		public string ForensicsRequestId { get; set; }
		[JsonProperty( "Batch" )]
		public BatchResponse[] Batch { get; set; }
	}
	
	[JsonObject]
	public class BatchResponse
	{
		[JsonProperty( "JobName" )]
		public string ModuleTaskBatchName { get; set; }
		[JsonProperty( "ExecutionTimeSeconds" )]
		public int ExecutionTimeSeconds { get; set; }
		[JsonProperty( "HasError" )]
		public bool HasError { get; set; }

		[JsonProperty( "Job" )]
		public JobResponse[] ModuleTasks { get; set; }
	}
	
	[JsonObject]
	public class JobResponse
	{
		[JsonProperty( "TaskId" )]
		public string TaskId { get; set; }
		[JsonProperty( "TypeName" )]
		public string TypeName { get; set; }
		[JsonProperty( "ExecutionTimeSeconds" )]
		public int ExecutionTimeSeconds { get; set; }
		/// <summary>
		/// With NullValueHandling.Ignore, a null Data or ErrorMessage is left out of the output
		/// instead of being written as null.
		/// </summary>
		[JsonProperty( "Data", NullValueHandling = NullValueHandling.Ignore )]
		public JToken Data { get; set; }
		[JsonProperty( "ErrorMessage", NullValueHandling = NullValueHandling.Ignore )]
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Has no JSON attributes, so its properties use their C# names as keys.
	/// </summary>
	public class ForensicsErrorResponseSchema
	{
		public string Error { get; set; }
		public string Data { get; set; }
	}
	#endregion
}
