/*
 * Turns each forensics batch request from the collector into one reply sent under the same request
 * id. HandleMessage parses the JSON and runs every job of every batch in order through RunJob.
 * RunJob picks the registered module task by the job's TypeName, which is the task's class name
 * without its "ModuleTask" ending. One BatchCommandsManager is shared by all batches of a request,
 * so its size budget covers the request's jobs in the order they run. A request that fails to
 * parse gets an error reply instead, and no job runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using CALSAVO.RemoteAgent.Common.Comm;
using CALSAVO.RemoteAgent.Common.InternalCommunication;
using CALSAVO.RemoteAgent.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELRITOR.ICDM.Communication;
using PELRITOR.ICDM.Modules.Contracts;
using PELRITOR.ICDM.Modules.Forensics.ModuleTasks;

namespace PELRITOR.ICDM.Modules.Forensics
{
    /// <summary>
    /// Runs the collector's forensics batch requests through the registered module tasks and
    /// answers each request with one batch response.
    /// </summary>
    public class ICDMForensicsModuleTasksManager : ICDMModuleTasksManagerBase
    {
        /// <summary>
        /// The same env and utilsManager are handed to every task that needs them. A later Register
        /// with the same key replaces the earlier task, because Register assigns through the
        /// indexer.
        /// </summary>
        public ICDMForensicsModuleTasksManager(IICDMComm msgMgr, EnvironmentManager env, IUtilsManager utilsManager)
            : base(msgMgr)
        {
            Register(new ProcessManagerModuleTask());
            Register(new RegistryModuleTask());
            Register(new RegistryKeyCollectionModuleTask());
            Register(new RunKeyHistoryModuleTask());
            Register(new OfficeHistoryModuleTask());
            Register(new UsbDeviceCollectionModuleTask(env));
            Register(new WinDirFileHandlerModuleTask(utilsManager));
            Register(new RecentFileCacheModuleTask(env));
            Register(new SetupFileModuleTask(env));
            Register(new WIN32TasksModuleTask());
            Register(new PSShellModuleTask(env));
            Register(new WmiModuleTask());
            Register(new WindowsEventLogModuleTask());
            Register(new PassTheHashModuleTask());
            Register(new SessionManagerModuleTask());
            Register(new ScreenShotManagerModuleTask());
            Register(new Strings2ModuleTask(env));
            Register(new ProcessInfoHandlerManagerModuleTask(env));
            Register(new SystemInfoModuleTask());
            Register(new YaraModuleTask());
            Register(new MemoryAnalysisModuleTask(env));
            Register(new TranslateSIDManagerModuleTask());
        }

        private void Register(IICDMModuleTask moduleTask)
        {
            string typeName = moduleTask.GetType().Name;
            // The key is the class name minus its last 10 characters, so "YaraModuleTask" becomes
            // "Yara". A class whose name does not end in "ModuleTask" would get a wrong key, and a
            // name shorter than 10 characters throws here.
            m_moduleTasks[typeName.Substring(0, typeName.Length - "ModuleTask".Length)] = moduleTask;
        }

        protected override void HandleMessage(JsonMessageReceivedEventArgs e)
        {
            ForensicsBatchRequestSchema request;
            try
            {
                request = JsonConvert.DeserializeObject<ForensicsBatchRequestSchema>(e.Json);
                // DeserializeObject gives null for a JSON "null". A missing commands or Batch is
                // thrown as a parse failure so that it gets the same error reply.
                if (request == null || request.commands == null || request.commands.Batch == null)
                {
                    throw new JsonSerializationException("the request has no commands.Batch");
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "HandleMessage::failed parsing request [{0}]", e.RequestId);
                // The reply holds the exception message and the raw JSON.
                Send(e.RequestId, new ForensicsErrorResponseSchema { Error = ex.Message, Data = e.Json });
                return;
            }

            // Without Params, MaxTotalSize keeps whatever the manager starts with.
            var batchCommandsManager = new BatchCommandsManager();
            if (request.commands.Params != null)
            {
                batchCommandsManager.MaxTotalSize = request.commands.Params.MaxTotalSize;
            }

            var batchResponses = new List<BatchResponse>();
            foreach (Batch batch in request.commands.Batch)
            {
                Stopwatch batchWatch = Stopwatch.StartNew();
                var batchResponse = new BatchResponse { ModuleTaskBatchName = batch.ModuleTaskBatchName };
                var jobResponses = new List<JobResponse>();
                // A batch with no ModuleTasks gets an empty job array instead of failing.
                foreach (Job job in batch.ModuleTasks ?? new Job[0])
                {
                    jobResponses.Add(RunJob(job, batchCommandsManager, batchResponse));
                }
                batchResponse.ModuleTasks = jobResponses.ToArray();
                // The cast truncates, so a batch that took 1.9 s reports 1.
                batchResponse.ExecutionTimeSeconds = (int)batchWatch.Elapsed.TotalSeconds;
                batchResponses.Add(batchResponse);
            }

            Send(e.RequestId, new ForensicsBatchResponseSchema { ForensicsRequestId = request.command_uid, Batch = batchResponses.ToArray() });
        }

        /// <summary>
        /// Every failure inside the try becomes the job's ErrorMessage, so one bad job never stops
        /// the rest of the batch.
        /// </summary>
        private JobResponse RunJob(Job job, BatchCommandsManager batchCommandsManager, BatchResponse batchResponse)
        {
            Stopwatch jobWatch = Stopwatch.StartNew();
            var jobResponse = new JobResponse { TaskId = job.TaskId, TypeName = job.TypeName };
            try
            {
                IICDMModuleTask moduleTask;
                // The null check comes first because a null dictionary key would throw
                // ArgumentNullException with a less useful message.
                if (job.TypeName == null || !m_moduleTasks.TryGetValue(job.TypeName, out moduleTask))
                {
                    throw new NotSupportedException(string.Format("unknown TypeName [{0}]", job.TypeName));
                }

                JToken data = moduleTask.ExecuteTask(job.Data);
                // Size is counted as UTF-8 bytes of the compact JSON. {"a":1} counts 7 bytes, and
                // null data counts 0.
                long dataSize = data == null ? 0 : Encoding.UTF8.GetByteCount(data.ToString(Formatting.None));
                if (batchCommandsManager.DecreaseMaxTotalSizeBy(dataSize))
                {
                    jobResponse.Data = data;
                }
                else
                {
                    // Data refused by the size budget is dropped and replaced by a message, but it
                    // does not set the batch's HasError.
                    jobResponse.ErrorMessage = string.Format("the job's data of {0} bytes is over the batch's MaxTotalSize", dataSize);
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "RunJob::[{0}] [{1}] failed", job.TaskId, job.TypeName);
                jobResponse.ErrorMessage = ex.Message;
                // HasError is set only by a thrown exception.
                batchResponse.HasError = true;
            }
            // The time is recorded for failed jobs as well.
            jobResponse.ExecutionTimeSeconds = (int)jobWatch.Elapsed.TotalSeconds;
            return jobResponse;
        }

        private void Send(string requestId, object response)
        {
            m_msgMgr.SendMessage(new OutgoingMessage(requestId, JsonConvert.SerializeObject(response)));
        }

        protected override void OnDispose()
        {
            foreach (IICDMModuleTask moduleTask in m_moduleTasks.Values)
            {
                // Every registered task is disposed when the manager is disposed.
                moduleTask.Dispose();
            }
        }
    }
}
