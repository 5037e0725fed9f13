/*
 * Starts ShellProcess.exe from the given library folder with a process ID as its only argument,
 * gathers each line it writes to standard output, and converts that list into the caller's type
 * through Json.NET; a shared Instance serves callers.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CALSAVO.RemoteAgent.Common.ProcessExecution.Args;
using Newtonsoft.Json.Linq;

namespace CALSAVO.RemoteAgent.Common.ProcessExec.Utils
{
    /// <summary>
    /// Runs the shell-process helper at the library path for a PID and hands back its output lines.
    /// </summary>
    public class StartShellProcessAsUser
    {
        public const string HELPER_FILE_NAME = "ShellProcess.exe";

        public static readonly StartShellProcessAsUser Instance = new StartShellProcessAsUser();

        public T Execute<T>(ShellProcessCommandArg args, uint pid, string libPath)
        {
            var info = new ProcessStartInfo(Path.Combine(libPath, HELPER_FILE_NAME), pid.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            var lines = new List<string>();
            using (Process helper = Process.Start(info))
            {
                string line;
                // Reading to the end of output before WaitForExit keeps a full pipe from stalling
                // the helper.
                while ((line = helper.StandardOutput.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                helper.WaitForExit();
            }
            // T must accept a JSON array of strings, such as List<string> or string[].
            return JToken.FromObject(lines).ToObject<T>();
        }
    }
}
