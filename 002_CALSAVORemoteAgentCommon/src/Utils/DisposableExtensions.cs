using System;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;

namespace CALSAVO.RemoteAgent.Common.Utils
{
    public static class DisposableExtensions
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Disposes and logs a failure under the given name instead of throwing it.
        /// </summary>
        public static void SafeDispose(this IDisposable toDispose, string name)
        {
            try
            {
                toDispose?.Dispose();
            }
            catch (Exception e)
            {
                s_log.Error(e, "SafeDispose failed [{0}]", name);
            }
        }
    }
}
