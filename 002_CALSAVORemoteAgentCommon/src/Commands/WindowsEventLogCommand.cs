/*
 * Reads Windows event log records whose event IDs match the request, starting from a given time,
 * and returns them as RemoteWindowsEvent objects. Execute finds the handler for the request's
 * command in a dictionary filled by the constructor, and turns any exception or unknown command
 * into a null response. The handler streams records from a reader supplied by
 * WindowsEventLogHelper and converts and disposes them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Messages;
using CALSAVO.RemoteAgent.Common.Utils;

namespace CALSAVO.RemoteAgent.Common.Commands
{
    public class WindowsEventLogCommand : ICommand
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<WindowsEventLogCommandsEnum, Func<WindowsEventLogRequest, WindowsEventLogResponse>> m_windowsEventsCommandsFactoryMapper;

        public WindowsEventLogCommand()
        {
            m_windowsEventsCommandsFactoryMapper = new Dictionary<WindowsEventLogCommandsEnum, Func<WindowsEventLogRequest, WindowsEventLogResponse>>
            {
                {WindowsEventLogCommandsEnum.GetEventsByIDs, GetWindowsEventLogsByIDs}
            };
        }

        private WindowsEventLogResponse GetWindowsEventLogsByIDs(WindowsEventLogRequest req)
        {
            // An absent or empty ID list returns null, which Execute passes straight back to the
            // caller.
            if (req.EventIDs == null || !req.EventIDs.Any())
            {
                return null;
            }
            var res = new WindowsEventLogResponse
            {
                Command = req.Command
            };

            // The request time is converted to local time before the reader is built; the using
            // block disposes the reader even on the early return below.
            using (var eventReader = WindowsEventLogHelper.GetEventReader(req.FromTime.ToLocalTime(), req.EventIDs.ToArray()))
            {
                if (eventReader == null)
                {
                    // A null reader gives a response that carries only the command, with Events
                    // left unset.
                    return res;
                }
                var eventsInfo = new List<RemoteWindowsEvent>();
                
                var eventRecord = eventReader.ReadEvent();
                // ReadEvent returns null after the last matching record. A record that fails
                // conversion is logged and skipped but still disposed, so three records where the
                // second throws give two events. An exception from ReadEvent itself reaches
                // Execute and discards everything read so far.
                while (eventRecord != null)
                {
                    try
                    {
                        eventsInfo.Add(new RemoteWindowsEvent(eventRecord));
                    }
                    catch (Exception ex)
                    {
                        s_log.Error(ex, "ERROR::Event::GetWindowsEventLogsByIDs");
                    }
                    eventRecord.Dispose();
                    eventRecord = eventReader.ReadEvent();
                }
                res.Events = eventsInfo;

            }
            return res;
        }

        public ResponseBase Execute(MessageBase msg)
        {
            ResponseBase responseBase = null;
            try
            {
                var req = (WindowsEventLogRequest) msg;
                s_log.Debug("Start::WindowsEventLogCommand::Execute::[{0}]", req.Command);
                Func<WindowsEventLogRequest, WindowsEventLogResponse> func;
                if (m_windowsEventsCommandsFactoryMapper.TryGetValue(req.Command, out func))
                {
                    responseBase = func.Invoke(req);
                }
                else
                {
                    s_log.Error("WindowsEventLogCommand::Unknown::[{0}]", req.Command);
                }
            }
            catch (Exception ex)
            {
                s_log.Error(ex, "Error::WindowsEventLogCommand");
            }
            return responseBase;
        }

        public void Dispose()
        {
        }
    }
}
