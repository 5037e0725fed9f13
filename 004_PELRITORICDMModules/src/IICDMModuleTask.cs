/*
 * Contract for a disposable task mapping JSON input to a JSON result.
 */
using Newtonsoft.Json.Linq;
using System;

namespace PELRITOR.ICDM.Modules
{
	public interface IICDMModuleTask : IDisposable
	{
		JToken ExecuteTask( JToken json );
	}
}
