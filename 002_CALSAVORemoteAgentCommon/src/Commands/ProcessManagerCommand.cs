/*
 * Builds a snapshot of running processes with each one's id, name, start time, session and, when
 * readable, its main-module path and version details; the request message is never read. The
 * process list is taken at once, but the per-process projection is a deferred LINQ query that runs
 * only when the response's Processes sequence is enumerated.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class ProcessManagerCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        public ResponseBase Execute(MessageBase msg)
        {
            var processInfos = Process.GetProcesses().Select(n =>
            {
                var info = new ProcessInfo();
                // Fields are filled in order, so when reading the start time or main module
                // throws, the id and name already set are kept and later fields stay at their
                // defaults; the error is logged only at debug level.
                try
                {
                    info.Id = n.Id.ToString();
                    info.Name = n.ProcessName;
                    info.StartTime = n.StartTime;
                    info.SessionID = n.SessionId;
                    if (n.MainModule != null)
                    {
                        info.Path = n.MainModule.FileName;
                        info.Company = n.MainModule.FileVersionInfo.CompanyName;
                        info.Description = n.MainModule.FileVersionInfo.FileDescription;
                        info.FileVersion = n.MainModule.FileVersionInfo.FileVersion;
                        info.Product = n.MainModule.FileVersionInfo.ProductName;
                    }
                }
                catch (Exception ex)
                {
                    s_log.Debug("ERROR::GetMainModule::{0}", ex.ToString());
                }
                finally
                {
                    // Each Process is disposed right after its fields are copied, whether or not
                    // reading them succeeded.
                    if (n != null)
                    {
                        n.Dispose();
                    }
                }
                return info;
            });

            return new ProcessManagerResponse {Processes = processInfos};
        }

        public void Dispose()
        {
        }
    }
}
