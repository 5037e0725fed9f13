/*
 * Mutable description of a registry location behind the IRegistryKey contract: a path, an integer
 * hive and optional rights.
 */
using Microsoft.Win32;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry;

namespace PELRITOR.ICDM.Modules.Forensics.Logic.Registry
{
    public class RegistryKeyWrapper : IRegistryKey
    {
        public RegistryKeyWrapper()
        {
            RegPath = string.Empty;
            Rights = null;
        }

        /// <summary>
        /// Copies only Rights and Hive, so RegPath stays null here rather than the empty string the
        /// default constructor gives.
        /// </summary>
        public RegistryKeyWrapper(RegistryKeyWrapper regManager)
        {
            Rights = regManager.Rights;
            Hive = regManager.Hive;
        }

        public string RegPath { get; set; }

        public int Hive { get; set; }
        public int? Rights { get; set; }
    }
}
