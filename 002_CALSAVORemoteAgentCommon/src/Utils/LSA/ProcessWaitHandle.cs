using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace CALSAVO.RemoteAgent.Common.Utils.LSA
{
    /// <summary>
    /// Class to provide process synchronization support
    /// </summary>
    public class ProcessWaitHandle : WaitHandle
    {
        /// <summary>
        /// Constructor to wrap process handle
        /// </summary>
        public ProcessWaitHandle(IntPtr processHandle)
        {
            // Passing false leaves the process handle open when this wait handle is disposed; the
            // caller keeps ownership.
            this.SafeWaitHandle = new SafeWaitHandle(processHandle, false);
        }
    }
}
