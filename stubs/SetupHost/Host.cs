// Stand-in for the setup host program that loads the plug-in: it creates one Plugin and calls it
// once for each stage named on the command line, with a stage, callback and product built from
// the options. It does the host's part and no more.
using System;
using System.Collections.Generic;
using CommonInstallPlugin;
using IRockwellSetup;

namespace SetupHost
{
    public class Host
    {
        public readonly HostCallback Callback = new HostCallback();
        public readonly HostProduct Product = new HostProduct();
        public readonly List<string> Stages = new List<string>();
        private readonly Plugin plugin = new Plugin();

        /// <summary>
        /// Options: --record, --uninstall-mode, --silent, --bundle NAME (the callback);
        /// --for install|modify|uninstall, --upgrade, --upgrade-code CODE, --feature NAME (the
        /// product). Any other word is a stage, spelt as after IsStage_.
        /// </summary>
        public Host(params string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--record": Callback.RecordMode = true; break;
                    case "--uninstall-mode": Callback.UninstallMode = true; break;
                    case "--silent": Callback.Mode = InstallUIMode.SILENT; break;
                    case "--bundle": Callback.BundleName = args[++i]; break;
                    case "--for": Product.SelectedFor = args[++i]; break;
                    case "--upgrade": Product.Upgrade = true; break;
                    case "--upgrade-code": Product.UpgradeCode = args[++i]; break;
                    case "--feature": Product.Features.Add(args[++i]); break;
                    default: Stages.Add(args[i]); break;
                }
            }
        }

        /// <summary>Calls the plug-in once a stage, in order; false when any call returned false.</summary>
        public bool Run(params string[] stages)
        {
            bool all = true;
            foreach (string stage in stages)
            {
                bool result = plugin.PerformRockwellSetupAction(new HostStage(stage), Callback, Product);
                Console.WriteLine("{0}: {1}", stage, result);
                all &= result;
            }
            return all;
        }

        public static int Main(string[] args)
        {
            Host host = new Host(args);
            return host.Run(host.Stages.ToArray()) ? 0 : 1;
        }
    }

    public class HostStage : IRockwellSetupStage
    {
        private readonly string name;

        public HostStage(string name)
        {
            this.name = name;
        }

        public bool IsStage_Initialize() { return name == "Initialize"; }
        public bool IsStage_PreConfigureFeatures() { return name == "PreConfigureFeatures"; }
        public bool IsStage_SetupLanguageChanged() { return name == "SetupLanguageChanged"; }
        public bool IsStage_InUpgradeBeforeInstall() { return name == "InUpgradeBeforeInstall"; }
        public bool IsStage_PreInstall() { return name == "PreInstall"; }
        public bool IsStage_PreModify() { return name == "PreModify"; }
        public bool IsStage_PostInstall() { return name == "PostInstall"; }
        public bool IsStage_PostUnistall() { return name == "PostUnistall"; }
        public bool IsStage_Finalize() { return name == "Finalize"; }
    }

    public class HostCallback : IRockwellSetupCallback
    {
        public bool RecordMode;
        public bool UninstallMode;
        public InstallUIMode Mode = InstallUIMode.INTERACTIVE;
        public string BundleName = "";

        public bool IsRecordMode() { return RecordMode; }
        public bool IsUninstallMode() { return UninstallMode; }
        public InstallUIMode GetInstallUIMode() { return Mode; }
        public string GetSoftwareBundleProductName() { return BundleName; }
        public void WriteToLog(string text) { Console.WriteLine(text); }
        public void WriteToLog(string text, string more) { Console.WriteLine(text + more); }
        public void WriteToLog(string text, int number) { Console.WriteLine(text + number); }
    }

    public class HostProduct : IRockwellSetupProduct
    {
        public string SelectedFor = "";
        public bool Upgrade;
        public string UpgradeCode = "";
        public readonly HashSet<string> Features = new HashSet<string>();

        public bool IsSelectedForInstall() { return SelectedFor == "install"; }
        public bool IsSelectedForModify() { return SelectedFor == "modify"; }
        public bool IsSelectedForUninstall() { return SelectedFor == "uninstall"; }
        public bool IsUpgrade() { return Upgrade; }
        public string GetUpgradeCode() { return UpgradeCode; }
        public bool IsSelectedFeature(string feature) { return Features.Contains(feature); }

        public void SetSelectedForUninstall(bool selected)
        {
            SelectedFor = selected ? "uninstall" : "";
        }

        public void SetFeatureIsSelected(string feature, bool selected)
        {
            if (selected) Features.Add(feature); else Features.Remove(feature);
        }

        public void SetFeatureIsEnabled(string feature, bool enabled, string details)
        {
            Console.WriteLine("SetFeatureIsEnabled {0} {1}: {2}", feature, enabled, details);
        }

        public void SetFeatureInfoForInstall(string feature, string title, string tips)
        {
            Console.WriteLine("SetFeatureInfoForInstall {0}: {1}: {2}", feature, title, tips);
        }

        public void SetMsiProperty(MsiPropertyType type, string value)
        {
            Console.WriteLine("SetMsiProperty {0}: {1}", type, value);
        }

        public void AddPluginPageForUninstall(IInstallPage page)
        {
            Console.WriteLine("AddPluginPageForUninstall {0}", page.GetType().Name);
        }
    }
}
