using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    /// <summary>
    /// Lists the MS-DOS device names and their targets through QueryDosDevice.
    /// </summary>
    public class SystemInfoCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private const int MaxChars = 65536;

        [DllImport("kernel32", SetLastError = true)]
        private static extern uint QueryDosDevice(string lpDeviceName, byte[] lpTargetPath, uint ucchMax);

        public ResponseBase Execute(MessageBase msg)
        {
            var req = (SystemInfoRequest)msg;
            var res = new SystemInfoResponse { DosDevices = new List<DosDevice>() };
            if (req.Command != SystemInfoCommandsEnum.QueryDosDevice)
            {
                s_log.Error("ExecuteMatchCommand::Unknown::[{0}]", req.Command);
                return res;
            }
            foreach (string name in Query(null))
            {
                res.DosDevices.Add(new DosDevice { DeviceName = name, TargetPath = Query(name)[0] });
            }
            return res;
        }

        /// <summary>
        /// The strings of QueryDosDevice's answer: all device names for null, else the device's
        /// targets, the current one first.
        /// </summary>
        private static string[] Query(string deviceName)
        {
            var buffer = new byte[MaxChars];
            uint length = QueryDosDevice(deviceName, buffer, MaxChars);
            if (length == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "QueryDosDevice " + deviceName);
            }
            return Encoding.Default.GetString(buffer, 0, (int)length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
        }
    }
}
