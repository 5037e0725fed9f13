/*
 * Response listing TaskServiceEntity entries in ScheduleTasks, null until assigned.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses
{
    public class WIN32TasksTaskResponse
    {
        public IEnumerable<TaskServiceEntity> ScheduleTasks { get; set; }
    }
}
