/*
 * Turns a MemoryAnalysisYaraConfig into text and back. The config is serialized to JSON,
 * compressed with ByteCompress and then Base64-encoded, and reading runs these steps in reverse.
 * Both methods return null for null or empty input and for any failure, which they log.
 */
using Newtonsoft.Json;
using CALSAVO.RemoteAgent.Common.Logger;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Requests.MemoryAnalysis;
using CALSAVO.RemoteAgent.Common.Serialization;
using System;
using System.Linq;
using System.Reflection;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.MemoryAnalysis.ProcessYaraAnalysis
{
    public class YaraConfigHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static MemoryAnalysisYaraConfig GetYaraConfigurationFromBase64(string base64Compressed)
        {
            if (String.IsNullOrEmpty(base64Compressed))
                return null;
            try
            {
                // Base64-decode, unzip, then deserialize: the exact reverse of
                // GetYaraConfigurationBase64.
                return JsonConvert.DeserializeObject<MemoryAnalysisYaraConfig>(ByteCompress.Unzip(Convert.FromBase64String(base64Compressed)));
            }
            catch (Exception e)
            {
                s_log.Error(e, "GetYaraConfigurationFromBase64");
                return null;
            }
        }
        public static string GetYaraConfigurationBase64(MemoryAnalysisYaraConfig yaraConfig)
        {
            if (yaraConfig == null)
                return null;
            try
            {
                return Convert.ToBase64String(ByteCompress.Zip(JsonConvert.SerializeObject(yaraConfig)));
            }
            catch (Exception e)
            {
                // The encoding path logs under the decoding method's name.
                s_log.Error(e, "GetYaraConfigurationFromBase64");
                return null;
            }
        }

    }
}
