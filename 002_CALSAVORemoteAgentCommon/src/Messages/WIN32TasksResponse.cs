/*
 * A response listing scheduled tasks with their folders, enabled state, Exec actions and trigger
 * kinds.
 */
using System.Collections.Generic;
using CALSAVO.RemoteAgent.Common.Models;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WIN32TasksResponse : ResponseBase
    {
        public IEnumerable<TaskServiceEntity> ScheduleTasks { get; set; }
    }
}
