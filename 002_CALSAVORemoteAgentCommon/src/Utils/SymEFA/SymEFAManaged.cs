/*
 * Wraps a native hashing library. When ICDM mode is enabled, the constructor loads the SETDADEFA
 * DLL, resolves its A1 export and calls it to get a COM interface pointer, then starts that
 * interface with the application base directory. IsActive records whether start-up succeeded and
 * gates GetFileHashes, which forwards to the interface. Failures in construction or hashing are
 * logged and swallowed, leaving the object inactive rather than throwing. Dispose and the
 * finalizer both stop the interface and clear the library handle without freeing it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using CALSAVO.RemoteAgent.Common.Logger;
using CALSAVO.RemoteAgent.Common.Services.Configuration;
using Microsoft.Win32.SafeHandles;

namespace CALSAVO.RemoteAgent.Common.Utils.SymEFA
{
    public class SymEFAManaged : ISymEFA
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private SETDADEFANamespace.ISETDADEFAInt m_symEFAInterface;
        private bool m_disposed;

        private IntPtr m_symEFALib;

        public bool IsActive { get; set; }

        public SymEFAManaged(EnvironmentManager envManager)
        {
            try
            {
                // With ICDM mode off nothing is loaded and IsActive stays false, so GetFileHashes
                // returns at once.
                if (envManager.IsICDMModeEnabled == false)
                {
                    s_log.Info(@"SymEFAManaged Ctor IsICDMModeEnabled [{0}] - SymEFA Disabled", envManager.IsICDMModeEnabled);
                    return;
                }
                IsActive = Init(envManager);
                envManager.IntercomObjProvider.InternalLogger.TraceOut(String.Format(@"SymEFAManaged Ctor Started IsActive[{0}]", IsActive), 1);
            }
            catch (Exception e)
            {
                s_log.Error(@"SymEFAManaged Ctor ex[{0}]", e.Message);

            }
        }

        private bool Init(EnvironmentManager envManager)
        {
            // FormatPlatformDLL builds the file name from the base name and extension, and the
            // file is looked up under LibPath.
            var dllPath = Path.Combine(envManager.LibPath, envManager.FormatPlatformDLL("SETDADEFA", "dll"));
            envManager.IntercomObjProvider.InternalLogger.TraceOut(
                String.Format(@"SymEFAManaged Ctor Lib: [{0}]", dllPath), 1);
            
            m_symEFALib = WindowsKernelUtils.LoadLibrary(dllPath);
            if (m_symEFALib == IntPtr.Zero)
            {
                WindowsKernelUtils.AssertWin32Error("m_symEFALib == IntPtr.Zero");
            }
            var entryPointSYMEFA = WindowsKernelUtils.GetProcAddress(m_symEFALib,
                                                                     @"A1");
            if (entryPointSYMEFA == IntPtr.Zero)
            {
                WindowsKernelUtils.AssertWin32Error("entryPointSYMEFA == IntPtr.Zero");
            }
            envManager.IntercomObjProvider.InternalLogger.TraceOut(
                String.Format(@"SymEFAManaged After GetProcAddress Ptr[{0}] Entry[{1}]", entryPointSYMEFA, "A1"), 1);
            if (entryPointSYMEFA == IntPtr.Zero)
            {
                WindowsKernelUtils.AssertWin32Error("entryPointSYMEFA == IntPtr.Zero");

            }
            // The export is called as a parameterless function returning a pointer, through a
            // delegate of type GetEfaCliHlpInt.
            var getEFACliHlpInt =
                (SETDADEFANamespace.GetEfaCliHlpInt)
                Marshal.GetDelegateForFunctionPointer(
                    entryPointSYMEFA, typeof (SETDADEFANamespace.GetEfaCliHlpInt));

            IntPtr pEfaCliHlpInt = IntPtr.Zero;
            pEfaCliHlpInt = getEFACliHlpInt();
            if (pEfaCliHlpInt == IntPtr.Zero)
            {
                WindowsKernelUtils.AssertWin32Error("pEfaCliHlpInt == IntPtr.Zero");
                return false;
            }
            // The as-cast yields null if the wrapped object does not implement ISETDADEFAInt,
            // which ends Init with false.
            m_symEFAInterface = Marshal.GetObjectForIUnknown(pEfaCliHlpInt) as SETDADEFANamespace.ISETDADEFAInt;

            if (m_symEFAInterface == null)
            {
                envManager.IntercomObjProvider.InternalLogger.TraceOut(
                    String.Format(@"SymEFAManaged Ctor m_symEFAInterface: [{0}]", m_symEFAInterface), 1);
                return false;
            }
            AppDomain domain = AppDomain.CurrentDomain;
            envManager.IntercomObjProvider.InternalLogger.TraceOut(
                String.Format(@"SymEFAManaged Ctor Application base of [{0}]:[{1}]", domain.FriendlyName,
                              domain.SetupInformation.ApplicationBase), 1);
            envManager.IntercomObjProvider.InternalLogger.TraceOut(
                String.Format(@"SymEFAManaged Ctor Version: [{0}]", Environment.Version.ToString()), 1);
            // Only a Start return of exactly 1 counts as success; any other value leaves IsActive
            // false.
            return m_symEFAInterface.Start(domain.SetupInformation.ApplicationBase) == 1;
        }

        public void GetFileHashes(int length, string[] files, SETDADEFANamespace.HashBytes[] results)
        {
            try
            {
                s_log.Info(@"SymEFAManaged GetFileHashes Start");
                // Inactive instances return without touching results, so the caller's array keeps
                // its prior contents.
                if (IsActive == false)
                {
                    s_log.Info(@"SymEFAManaged GetFileHashes End - SymEFA Not Active");
                    return;
                }
                m_symEFAInterface.GetFileHashes(length, files, results);
                s_log.Info(@"SymEFAManaged GetFileHashes End");
            }
            catch (Exception e)
            {

                // Exceptions from the native call are logged by message only and not rethrown.
                s_log.Error(@"SymEFAManaged GetFileHashes ex[{0}]", e.Message);

            }
        }

        private void DisposeNotManaged()
        {
            try
            {
                IsActive = false;
                // The library handle is only zeroed below and never released here, as this message
                // records.
                if (m_symEFALib != IntPtr.Zero)
                {
                    s_log.Info(@"This library should never get free, please address endpoint team for more information.");
                }
                if (m_symEFAInterface != null)
                {
                    m_symEFAInterface.Stop();
                    // Nulling the interface after Stop means any later pass through this method
                    // skips Stop.
                    m_symEFAInterface = null;
                }
                m_symEFALib = IntPtr.Zero;
            }
            catch (Exception e)
            {
                s_log.Error(@"SymEFAManaged::Dispose", e);
            }
        }

        ~SymEFAManaged()
        {
            DisposeNotManaged();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running DisposeNotManaged again
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }


        public void Dispose(bool disposing)
        {
            // m_disposed makes repeated calls no-ops; the disposing flag does not change what is
            // released.
            if (m_disposed) return;

            DisposeNotManaged();
            m_disposed = true;
        }
    }
}
