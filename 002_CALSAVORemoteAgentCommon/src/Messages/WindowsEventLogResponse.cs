/*
 * Messages for event log queries. The request lists event ids and a start time. The response
 * returns events reduced to plain data. RemoteWindowsEvent copies an EventRecord's id as text, its
 * creation time and each property value, and RemoteEventProperty keeps each value only as a
 * string. Both message types default Command to GetEventsByIDs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Reflection;
using CALSAVO.RemoteAgent.Common.Logger;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class WindowsEventLogResponse : ResponseBase
    {
        public WindowsEventLogResponse()
        {
            Command = WindowsEventLogCommandsEnum.GetEventsByIDs;
        }

        public WindowsEventLogCommandsEnum Command { get; set; }

        public IEnumerable<RemoteWindowsEvent> Events { get; set; }
        
    }
    public class RemoteWindowsEvent
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RemoteWindowsEvent()
        {
        }

        /// <summary>
        /// A failure while copying is logged. If it happens after the array is allocated, the slots
        /// not yet filled remain null; if it happens earlier, Properties stays null.
        /// </summary>
        public RemoteWindowsEvent(EventRecord record)
        {
            try
            {
                // The integer id is stored as its decimal text.
                ID = record.Id.ToString();
                TimeCreated = record.TimeCreated;
                // The array is sized to the property count up front, so index i matches the
                // record's property at i.
                Properties = new RemoteEventProperty[record.Properties.Count];
                for (int i = 0; i < record.Properties.Count; i++)
                {
                    var eventProperty = record.Properties[i].Value;
                    Properties[i] = new RemoteEventProperty(eventProperty);

                }
            }
            catch (Exception exc)
            {
                s_log.Error(exc, "RemoteWindowsEvent CTOR");
            }
        }

        public string ID { get; set; }

        public DateTime? TimeCreated { get; set; }

        public IList<RemoteEventProperty> Properties { get; set; }

    }

    public class RemoteEventProperty
    {
        public RemoteEventProperty()
        {
        }

        /// <summary>
        /// Stores only the text form, so the original type is lost in transfer; a null value stays null.
        /// </summary>
        public RemoteEventProperty(object value)
        {
            Value = value?.ToString();
        }

        public string Value { get; set; }


    }


    public class WindowsEventLogRequest : MessageBase
    {
        public WindowsEventLogCommandsEnum Command { get; set; }

        public IEnumerable<string> EventIDs { get; set; }

        /// <summary>
        /// FromTime is a non-nullable DateTime, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime FromTime { get; set; }

        public WindowsEventLogRequest()
        {
            Command = WindowsEventLogCommandsEnum.GetEventsByIDs;
        }
    }
}
