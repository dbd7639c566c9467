using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

// The plug-in keeps its stage objects and the backup flag in static fields, and all tests share
// one registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonInstallPlugin.Tests
{
    /// <summary>
    /// Each test runs with the LocalMachine hive in a temporary folder, the current folder in
    /// another (the security-driver check looks there under Mono) and standard output captured.
    /// The keys and the driver file that a test writes are deleted after it.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        // The code's own literals that no constant holds, written once here.
        protected const string Bundle = "RSLinx Classic";
        protected const string Vendor = @"SOFTWARE\Rockwell Software";
        protected const string SecurityKey = Vendor + @"\RSLinx";
        protected const string InstallPathKey = SecurityKey + @"\Installation Path";
        protected const string DriverFile = @"\SentinelClient.dll";
        protected const string ImageName = "RSLINX";
        protected const string Feature = "EnableSecurity";

        protected const string UpgradeCode = "{0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0}";
        protected readonly StringWriter Output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        static PluginTest()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.CurrentDirectory = folder;
        }

        protected PluginTest()
        {
            Console.SetOut(Output);
        }

        /// <summary>A private constant or static field of Plugin: the code's own string.</summary>
        protected static string Field(string name)
        {
            return (string)typeof(Plugin).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        protected static void SetValue(RegistryKey root, string key, string name, object data)
        {
            using (RegistryKey k = root.CreateSubKey(key))
            {
                k.SetValue(name, data);
            }
        }

        protected static bool KeyExists(RegistryKey root, string key)
        {
            using (RegistryKey k = root.OpenSubKey(key))
            {
                return k != null;
            }
        }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            Registry.LocalMachine.DeleteSubKeyTree(Vendor, false);
            Registry.CurrentUser.DeleteSubKeyTree(Field("strLinxModifyFeatureKey"), false);
            Registry.CurrentUser.DeleteSubKeyTree(Field("strLinxModifyProductKey"), false);
            File.Delete(DriverFile);
        }
    }
}
