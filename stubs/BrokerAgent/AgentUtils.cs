// Stand-in of the broker agent's script runner (Obrotro.Cds.Util.AgentUtils): runs a program directly,
// with the arguments given, and hands back its output or its exit code. Its standard error is the host's.
using System;
using System.Diagnostics;

namespace Obrotro.Cds.Util
{
    public static class AgentUtils
    {
        /// <summary>The program's standard output, without its trailing newline.</summary>
        public static string ExecScript(string path, string[] args)
        {
            return Run(path, args, out _).TrimEnd('\n');
        }

        /// <summary>The lines of the program's standard output.</summary>
        public static string[] ExecScriptMultiline(string path, string[] args)
        {
            return Run(path, args, out _).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The program's exit code.</summary>
        public static int ExecScriptWithExitValue(string path, string[] args)
        {
            Run(path, args, out int exitCode);
            return exitCode;
        }

        private static string Run(string path, string[] args, out int exitCode)
        {
            var startInfo = new ProcessStartInfo(path, args) { RedirectStandardOutput = true };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
