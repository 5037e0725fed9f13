/*
 * Plain data holder for one registry finding: key, value name, data, an optional modification time
 * and an operation type, all set after empty construction.
 */
using System;
using PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry;
namespace PELRITOR.ICDM.Modules.Forensics.Logic.Registry
{
    public class RegistryKeyResult
    {
        public RegistryKeyResult()
        {

        }
        public string Key { get; set; }

        public string Value { get; set; }

        public string Data { get; set; }

        public DateTime? DateModified { get; set; }

        public OperationType OperationType { get; set; }
    }
}
