using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SetupHost;
using Xunit;

namespace CommonInstallPlugin.Tests
{
    /// <summary>
    /// An upgrade stops the running program, backs up its configuration with the backup tool
    /// found under the install path, and restores it after the install.
    /// </summary>
    public class BackupTests : PluginTest
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        private readonly string backupFile = Path.GetTempPath() + Field("strBackupFileName");
        private Process program;

        public BackupTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(typeof(BackupCmd.Program).Assembly.Location, folder + "backupcmd.exe");
            SetValue(Registry.LocalMachine, InstallPathKey, "Path", folder);
            // A backup file left over from an earlier run would let the asserts pass without any
            // backup taking place.
            File.Delete(backupFile);
        }

        [Fact]
        public void AnUpgradeStopsTheProgramBacksUpItsConfigurationAndRestoresIt()
        {
            File.WriteAllText(folder + "configuration", "saved");
            StartProgram();
            Host host = new Host("--for", "install", "--upgrade");

            host.Run("PreInstall");
            Assert.True(program.HasExited);
            Assert.Equal("saved", File.ReadAllText(backupFile));

            // The file is changed first, so the assert below passes only if PostInstall copied the
            // backup back over it.
            File.WriteAllText(folder + "configuration", "changed");
            host.Run("PostInstall");
            Assert.Equal("saved", File.ReadAllText(folder + "configuration"));
        }

        [Fact]
        public void WithoutAConfigurationTheBackupFailsAndLeavesNoBackupFile()
        {
            // No configuration is written, so the tool finds nothing to copy and exits with 1
            // without writing a file.
            new Host("--for", "install", "--upgrade").Run("PreInstall");

            Assert.False(File.Exists(backupFile));
        }

        [Fact]
        public void KillingTheProgramWaitsForItToExit()
        {
            StartProgram();

            Assert.True(ProcessTermination.KillProcess(ImageName));
            Assert.True(program.HasExited);
        }

        /// <summary>A copy of sleep under the program's image name, running.</summary>
        private void StartProgram()
        {
            File.Copy("/bin/sleep", folder + ImageName);
            // The argument 60 keeps the copy alive well past the test, so only a stop by the
            // plug-in can end it.
            program = Process.Start(new ProcessStartInfo(folder + ImageName, "60") { UseShellExecute = false });
        }

        public override void Dispose()
        {
            if (program != null && !program.HasExited)
            {
                program.Kill();
            }
            Directory.Delete(folder, true);
            File.Delete(backupFile);
            base.Dispose();
        }
    }
}
