/*
 * A request that either starts matching with a YaraConfiguration or carries a command with
 * per-process match options. YaraRequestFactory builds the start and dispose forms. IsValid checks
 * only the configuration, so it returns false for any request built without one, including match
 * and dispose requests.
 */
namespace CALSAVO.RemoteAgent.Common.Messages
{
    public class YaraRequest : MessageBase
    {
        public YaraRequest()
        {
        }

        public YaraRequest(YaraConfiguration yaraConfig)
        {
            Command = YaraCommandsEnum.StartYara;
            YaraConfig = yaraConfig;
        }

        /// <summary>
        /// This constructor leaves YaraConfig null.
        /// </summary>
        public YaraRequest(YaraCommandsEnum command, YaraMatchRequestOptions matchRequestOptions)
        {
            Command = command;
            MatchRequestOptions = matchRequestOptions;
        }

        public YaraCommandsEnum Command { get; set; }

        public YaraConfiguration YaraConfig { get; set; }

        public YaraMatchRequestOptions MatchRequestOptions { get; set; }

        public bool IsValid(out string error)
        {
            error = string.Empty;
            if (YaraConfig == null)
            {
                error = "YaraConfig::IsNull";
                return false;
            }

            string configError;
            // A bad configuration gives an error such as
            // "YaraConfig::BadConfig::(BehaviorRules::Empty)".
            if (!YaraConfig.IsCorrectConfiguration(out configError))
            {
                error = string.Format("YaraConfig::BadConfig::{0}", configError);
                return false;
            }

            return true;
        }
    }

    public static class YaraRequestFactory
    {
        public static YaraRequest GetStartYaraRequest(YaraConfiguration yaraConfig)
        {
            var request = new YaraRequest(yaraConfig)
            {
                Command = YaraCommandsEnum.StartYara
            };
            return request;
        }

        public static YaraRequest GetDisposeYaraRequest()
        {
            // Dispose requests carry neither a configuration nor match options.
            var request = new YaraRequest
            {
                Command = YaraCommandsEnum.DisposeYara
            };
            return request;
        }
    }
}
