using System;

namespace CALSAVO.RemoteAgent.Common.Messages
{
    /// <summary>
    /// One registry query and, once answered, its result. Equal and hashed by the request fields
    /// only, so an answer finds its request in sets and dictionaries.
    /// </summary>
    public class RegistryRequestInfo
    {
        public RegistryCommandsEnum Command { get; set; }

        public int Hive { get; set; }

        public string Path { get; set; }

        public int? Rights { get; set; }

        public string ValueProperty { get; set; }

        public bool IsValueAsString { get; set; }

        public string[] SubKeyNames { get; set; }

        public string[] ValueNames { get; set; }

        public object Value { get; set; }

        public DateTime? DateModified { get; set; }

        public bool IsKeyExists { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RegistryRequestInfo;
            return other != null &&
                Command == other.Command &&
                Hive == other.Hive &&
                Path == other.Path &&
                Rights == other.Rights &&
                ValueProperty == other.ValueProperty &&
                IsValueAsString == other.IsValueAsString;
        }

        public override int GetHashCode()
        {
            return Tuple.Create(Command, Hive, Path, Rights, ValueProperty, IsValueAsString).GetHashCode();
        }
    }
}
