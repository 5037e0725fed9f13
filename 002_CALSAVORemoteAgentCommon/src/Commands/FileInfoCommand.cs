/*
 * Answers a file-information request by looking up the request's command in a dictionary built in
 * the constructor, where GetRemoteFilesInfo is the only entry. The handler turns each requested
 * path into a RemoteFileInfo that carries the path and an executable flag. Execute logs and
 * swallows every failure, so callers get either a complete response or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class FileInfoCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Built once in the constructor and only read after that; a command value not in it makes
        /// Execute log an error and return null.
        /// </summary>
        private readonly Dictionary<FileInfoCommandsEnum, Func<FileInfoRequest, FileInfoResponse>> m_registryCommandsFactoryMapper;

        public FileInfoCommand()
        {
            m_registryCommandsFactoryMapper = new Dictionary<FileInfoCommandsEnum, Func<FileInfoRequest, FileInfoResponse>>
            {
                {FileInfoCommandsEnum.GetRemoteFilesInfo, GetFilesInfo}
            };
        }

        private FileInfoResponse GetFilesInfo(FileInfoRequest arg)
        {
            var res = new FileInfoResponse();
            var remoteInfos = new List<RemoteFileInfo>();
            // Output keeps input order and duplicates, one entry per path. A null list, or a path
            // FileInfo rejects such as an empty string, throws here, and through Execute's catch
            // the whole response is lost.
            foreach (var fullName in arg.LocalFilesPaths)
            {
                var item = new RemoteFileInfo {FullName = fullName, IsExe = new FileInfo(fullName).IsExeFile()};
                remoteInfos.Add(item);
            }

            res.RemoteFileInfos = remoteInfos;
            return res;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            ResponseBase responseBase = null;
            try
            {
                var req = (FileInfoRequest) msg;
                s_log.Debug("Start::ExecuteFileInfoCommand::Execute::[{0}]", req.Command);
                Func<FileInfoRequest, FileInfoResponse> func;
                if (m_registryCommandsFactoryMapper.TryGetValue(req.Command, out func))
                {
                    responseBase = func.Invoke(req);
                }
                else
                {
                    s_log.Error("ExecuteFileInfoCommand::Unknown::[{0}]", req.Command);
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::ExecuteFileInfoCommand");
            }
            return responseBase;
        }

        public void Dispose()
        {
        }
    }
}
