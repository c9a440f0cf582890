/*
 * Splits the command-line arguments at the first literal "sc" token. Everything before it goes to
 * InstallUtil.exe in the runtime directory, and everything after it goes to sc.exe in the system
 * folder. Each part runs as a windowless child process, the installer first and sc second. The
 * program returns -1 if either run fails, otherwise 0.
 */
namespace ServiceInstallUtility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class Program
    {
        private static string scCommand = "sc";

        [STAThread]
        private static int Main(string[] args)
        {
            if ((args == null) || (args.Length == 0))
            {
                return 0;
            }
            List<string> list = new List<string>();
            list.AddRange(args);
            List<string> installArgs = new List<string>();
            List<string> serviceStatusArgs = new List<string>();
            // int.MaxValue means no "sc" token was found, and IndexOf picks the first one.
            // Example: "a.exe sc start Svc" gives install arguments [a.exe] and sc arguments
            // [start, Svc].
            int startPosOfState = int.MaxValue;
            if (list.Contains(scCommand))
            {
                startPosOfState = list.IndexOf(scCommand);
                serviceStatusArgs = list.GetRange(startPosOfState + 1, (list.Count - startPosOfState) - 1);
            }
            if (startPosOfState == int.MaxValue)
            {
                installArgs = list;
            }
            else if (startPosOfState > 0)
            {
                // When "sc" comes first (index 0), installArgs stays empty, so InstallUtil is
                // skipped.
                installArgs = list.GetRange(0, startPosOfState);
            }
            int exitCode = 0;
            if (installArgs.Count > 0)
            {
                string arguments = ConvertArgsToString(installArgs);
                string installUtilPath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe");
                if (!ExecuteCommand(installUtilPath, arguments))
                {
                    // An install failure still lets the sc step run; it only sets the exit code.
                    exitCode = -1;
                }
            }
            if (serviceStatusArgs.Count > 0)
            {
                string statusArguments = ConvertArgsToString(serviceStatusArgs);
                string scPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "sc.exe");
                if (!ExecuteCommand(scPath, statusArguments))
                {
                    exitCode = -1;
                }
            }
            return exitCode;
        }

        private static bool ExecuteCommand(string exePath, string arguments)
        {
            // A missing executable counts as a failure, and no process is started.
            if (!File.Exists(exePath))
            {
                return false;
            }
            ProcessStartInfo info = new ProcessStartInfo(exePath, arguments);
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            try
            {
                using (Process process = Process.Start(info))
                {
                    // Waits at most 60 seconds. If the process is still running, reading ExitCode
                    // throws, and the catch turns that into false.
                    process.WaitForExit(60000);
                    if (process.ExitCode != 0)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private static string ConvertArgsToString(List<string> args)
        {
            if ((args == null) || (args.Count == 0))
            {
                return null;
            }
            StringBuilder builder = new StringBuilder();
            foreach (string str in args)
            {
                // An argument containing a space is wrapped in quotes so the child reads it as one
                // token, e.g. C:\My Svc\a.exe becomes "C:\My Svc\a.exe".
                if (str.Contains(" "))
                {
                    builder.Append("\"").Append(str).Append("\"");
                }
                else
                {
                    builder.Append(str);
                }
                builder.Append(" ");
            }
            // Removes the separator added after the last argument. The list is non-empty here, so
            // Length is at least 1.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }
    }
}
