namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.Registry
{
    using System;

    /// <summary>
    /// An interface for a registry key type.
    /// </summary>
    public interface IRegistryKey
    {
        /// <summary>
        /// Gets the path to the registry key. (relative to the registry hive it belongs to)
        /// </summary>
        string RegPath { get; }

        /// <summary>
        /// Gets a value indicating to which hive the registry key belongs.
        /// </summary>
        Int32 Hive { get; }

        /// <summary>
        /// Gets a value indicating the rights to the registry key.
        /// </summary>
        Nullable<Int32> Rights { get; }
    }
}
