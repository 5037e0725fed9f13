/*
 * Calls LsaUtils.WTSEnumerateSessions and keeps the returned session buffer pointer, entry count
 * and return value, then frees the buffer through LsaUtils.WTSFreeMemory on disposal or
 * finalization. Both paths go through DisposeNotManaged, which zeroes the pointer after freeing,
 * so a later call finds nothing to free.
 */
using System;

namespace CALSAVO.RemoteAgent.Common.Utils.LSA
{
    public class WTSEnumerateSessions : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Makes no native call, so disposing this instance frees nothing.
        /// </summary>
        public WTSEnumerateSessions()
        {
            SessionInfoPtr = IntPtr.Zero;
            Count = 0;
        }

        public IntPtr SessionInfoPtr { get; set; }

        public WTSEnumerateSessions(IntPtr hServer, int reserved, int version)
        {
            IntPtr ppSessionInfo = IntPtr.Zero;
            int count = 0;

            // Locals are passed by ref because properties cannot be ref arguments; their results
            // are copied out afterwards.
            RetVal = LsaUtils.WTSEnumerateSessions(hServer, reserved, version, ref ppSessionInfo, ref count);

            SessionInfoPtr = ppSessionInfo;

            Count = count;
        }

        public int RetVal { get; set; }

        public int Count { get; set; }

        private void DisposeNotManaged()
        {
            try
            {
                if (SessionInfoPtr == IntPtr.Zero) return;

                LsaUtils.WTSFreeMemory(SessionInfoPtr);

                SessionInfoPtr = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                // Freeing errors are logged instead of thrown, so neither Dispose nor the
                // finalizer raises.
                s_log.Error("WTSEnumerateSessions::Dispose::err[{0}]", ex.Message);
            }
        }

        ~WTSEnumerateSessions()
        {
            DisposeNotManaged();
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, whose free would otherwise be redundant.
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            // Repeat calls return at once; the disposing argument does not change the work done.
            if (this.disposed) return;

            DisposeNotManaged();

            this.disposed = true;
        }
        private static readonly Logger.ILog s_log = Logger.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
