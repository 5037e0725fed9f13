/*
 * Answers a registry request by casting the message to RegistryRequest and handing all the work to
 * RegistryHelper.GetRegistryResponse, with the fixed value 50.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class RegistryCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<RegistryCommandsEnum, Func<RegistryRequestInfo, RegistryRequestInfo>> m_registryCommandsFactoryMapper;

        public ResponseBase Execute(MessageBase msg)
        {
            // Created before the call, so a failed cast or a helper error still gives the caller
            // an empty RegistryResponse rather than null.
            var regResponse = new RegistryResponse();
            try
            {
                regResponse = RegistryHelper.GetRegistryResponse((RegistryRequest) msg, 50);
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::ExecuteRegistryCommand");
            }
            return regResponse;
        }

        public void Dispose()
        {
        }
    }
}
