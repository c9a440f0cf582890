/*
 * Runs the built ServiceInstallUtility.exe under mono as a child process and checks its exit codes
 * and the files it leaves behind. Each test gets its own temporary services directory, passed to
 * the child as SC_SERVICES. The sc tests run from stubsDir and expect one file per service name,
 * holding its state.
 */
namespace ServiceInstallUtility.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class ProgramTests
    {
        private static string sourceDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private static string stubsDir = Path.GetFullPath(Path.Combine(sourceDir, "../../stubs"));
        /// <summary>
        /// An instance field, so xUnit's new instance per test gives each test a fresh directory.
        /// </summary>
        private string services = Directory.CreateTempSubdirectory().FullName;

        private int Run(string workingDir, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono");
            info.ArgumentList.Add(Path.Combine(sourceDir, "ServiceInstallUtility/bin/Debug/net48/ServiceInstallUtility.exe"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            // Relative paths used by the child, such as Probe.dll or the installer's "installed"
            // file, resolve against this directory.
            info.WorkingDirectory = workingDir;
            info.Environment["SC_SERVICES"] = services;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void NoArgumentsExitsZero()
        {
            Assert.Equal(0, Run(services));
        }

        [Fact]
        public void InstallRunsTheAssemblysInstaller()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "Probe.cs"),
                "[System.ComponentModel.RunInstaller(true)] public class Probe : System.Configuration.Install.Installer {" +
                " public override void Install(System.Collections.IDictionary state) { System.IO.File.WriteAllText(\"installed\", \"\"); } }");
            // Compiles a one-class installer library into dir, so Run can pass Probe.dll by
            // relative name.
            Process.Start(new ProcessStartInfo("mcs", "-t:library -r:System.Configuration.Install.dll Probe.cs") { WorkingDirectory = dir }).WaitForExit();
            Assert.Equal(0, Run(dir, "Probe.dll"));
            Assert.True(File.Exists(Path.Combine(dir, "installed")));
            // An exit code of -1 reads as 255 on Unix, where only the low eight bits survive.
            Assert.Equal(255, Run(dir, "/nosuchoption"));
        }

        [Fact]
        public void ScCreatesAndStartsAServiceWithASpaceInItsName()
        {
            Assert.Equal(0, Run(stubsDir, "sc", "create", "My Service"));
            Assert.Equal(0, Run(stubsDir, "sc", "start", "My Service"));
            Assert.Equal("RUNNING", File.ReadAllText(Path.Combine(services, "My Service")).Trim());
        }

        [Fact]
        public void ScFailingOrMissingExitsMinusOne()
        {
            Assert.Equal(255, Run(stubsDir, "sc", "start", "Never Created"));
            Run(stubsDir, "sc", "create", "X");
            // The same call from the services directory, away from stubsDir, is the missing-sc
            // case.
            Assert.Equal(255, Run(services, "sc", "start", "X"));
        }

        [Fact]
        public void InstallUtilFailingStillRunsSc()
        {
            // The option failure gives 255, yet file X shows sc create still ran.
            Assert.Equal(255, Run(stubsDir, "/nosuchoption", "sc", "create", "X"));
            Assert.True(File.Exists(Path.Combine(services, "X")));
        }
    }
}
