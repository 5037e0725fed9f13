using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// Turns messages into UTF-8 JSON and back; the type to read is found from TypeName, by
    /// getType or, without it, among the types of this assembly.
    /// </summary>
    public class MessageFactory
    {
        private readonly Func<string, Type> m_getType;

        public MessageFactory(Func<string, Type> getType)
        {
            m_getType = getType ?? (typeName => typeof(MessageBase).Assembly.GetType(typeName));
        }

        public byte[] SerializeMessage(MessageBase msg)
        {
            msg.SetTypeName();
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(msg));
        }

        public MessageBase DeserializeMessage(byte[] data)
        {
            JObject json = JObject.Parse(Encoding.UTF8.GetString(data));
            Type type = m_getType((string)json["TypeName"]);
            return (MessageBase)json.ToObject(type);
        }
    }
}
