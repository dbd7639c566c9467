using System.IO;
using System.Resources;
using Microsoft.Win32;
using SetupHost;
using Xunit;

namespace CommonInstallPlugin.Tests
{
    /// <summary>Each stage's job, run through the host stand-in as the host calls the plug-in.</summary>
    public class StageTests : PluginTest
    {
        private static readonly string Dependant = Field("strCommonInstallUninstallReg");
        /// <summary>
        /// The product's dependency key, named by its upgrade code, and the temporary name that
        /// Initialize moves it to.
        /// </summary>
        private static readonly string Product = Dependant + "\\" + UpgradeCode;
        private static readonly string Temporary = Dependant + "\\" + Field("strClassicTempReg");

        [Fact]
        public void InitializeRenamesTheDependencyKeyAndFinalizeRenamesItBack()
        {
            // The data sits in a subkey, so the move must carry the whole subtree.
            SetValue(Registry.LocalMachine, Product + @"\Sub", "Name", "Data");
            Host host = new Host("--bundle", Bundle, "--upgrade-code", UpgradeCode);

            host.Run("Initialize");
            Assert.False(KeyExists(Registry.LocalMachine, Product));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Temporary + @"\Sub"))
            {
                Assert.Equal("Data", key.GetValue("Name"));
            }

            host.Run("Finalize");
            Assert.True(KeyExists(Registry.LocalMachine, Product + @"\Sub"));
            Assert.False(KeyExists(Registry.LocalMachine, Temporary));
        }

        [Fact]
        public void PostUninstallDeletesTheTemporaryKeySoFinalizeDoesNotRenameItBack()
        {
            SetValue(Registry.LocalMachine, Product, "Name", "Data");

            // PostUnistall, spelt as the host spells it, runs between the other two stages;
            // afterwards neither key may be left.
            new Host("--bundle", Bundle, "--upgrade-code", UpgradeCode).Run("Initialize", "PostUnistall", "Finalize");

            Assert.False(KeyExists(Registry.LocalMachine, Temporary));
            Assert.False(KeyExists(Registry.LocalMachine, Product));
        }

        [Theory]
        [InlineData("strBootPDependKeyValue1", true)]
        [InlineData("strBootPDependKeyValue2", true)]
        [InlineData(null, false)]
        public void InUpgradeBeforeInstallDeletesTheOtherToolsDependencyOnlyForTheTwoVersions(string data, bool deleted)
        {
            string key = Field("strBootPDependKey");
            string name = Field("strBootPDependKeyValueName");
            // The data "other" matches neither of the two Plugin strings, so that row expects the
            // value to stay.
            SetValue(Registry.LocalMachine, key, name, data == null ? "other" : Field(data));

            new Host().Run("InUpgradeBeforeInstall");

            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                // SetValue created the key, so k is not null, and a null value means the stage
                // deleted it.
                Assert.Equal(deleted, k.GetValue(name) == null);
            }
        }

        /// <summary>
        /// The security value is "1" in every row. PreInstall enables security only for a product
        /// selected for install, with the feature chosen and the driver present. Dropping the
        /// driver, the feature or the install selection turns it off. A silent run enables it
        /// without the feature. PreModify asks for modify instead of install.
        /// </summary>
        [Theory]
        [InlineData("PreInstall", "--for install --feature " + Feature, true, true)]
        [InlineData("PreInstall", "--for install --feature " + Feature, false, false)]
        [InlineData("PreInstall", "--for install", true, false)]
        [InlineData("PreInstall", "--for modify --feature " + Feature, true, false)]
        [InlineData("PreInstall", "--for install --silent", true, true)]
        [InlineData("PreModify", "--for modify --feature " + Feature, true, true)]
        [InlineData("PreModify", "--for install --feature " + Feature, true, false)]
        [InlineData("PreModify", "--for modify --silent", true, true)]
        public void SecurityIsEnabledOnlyWithTheDriverForTheSelectedProduct(string stage, string options, bool driver, bool enabled)
        {
            if (driver)
            {
                File.WriteAllText(DriverFile, "");
            }
            SetValue(Registry.LocalMachine, SecurityKey, Field("securityValueName"), "1");

            new Host(options.Split(' ')).Run(stage);

            Assert.Equal(enabled, Output.ToString().Contains("SetMsiProperty MSI_CUSTOMACTIONDATA"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("securityValueDisabled")]
        public void ASilentRunLeavesSecurityOffWhenItWasOffBefore(string earlier)
        {
            // The driver and the feature are present, but the security value is absent or
            // disabled. A silent run must then set no MSI property, unlike the silent row above,
            // where the value is "1".
            File.WriteAllText(DriverFile, "");
            if (earlier != null)
            {
                SetValue(Registry.LocalMachine, SecurityKey, Field("securityValueName"), Field(earlier));
            }

            new Host("--for", "install", "--feature", Feature, "--silent").Run("PreInstall");

            Assert.DoesNotContain("SetMsiProperty", Output.ToString());
        }

        [Theory]
        [InlineData("strLinxInstalledValue", false)]
        [InlineData(null, true)]
        public void PreInstallRemovesTheOldVersionsInstallerKeysOnlyWhenItIsInstalled(string version, bool stay)
        {
            SetValue(Registry.LocalMachine, Field("strLinxInstalledKey"), Field("strLinxInstalledValueName"),
                version == null ? "other" : Field(version));
            // Both keys are created and closed at once; PreInstall should remove them only when
            // the installed value matches Plugin's string.
            Registry.CurrentUser.CreateSubKey(Field("strLinxModifyFeatureKey")).Close();
            Registry.CurrentUser.CreateSubKey(Field("strLinxModifyProductKey")).Close();

            new Host().Run("PreInstall");

            Assert.Equal(stay, KeyExists(Registry.CurrentUser, Field("strLinxModifyFeatureKey")));
            Assert.Equal(stay, KeyExists(Registry.CurrentUser, Field("strLinxModifyProductKey")));
        }

        [Fact]
        public void SetupLanguageChangedShowsTheSecurityFeatureFromTheResources()
        {
            // The expected texts come from the plug-in's own resources, so the test holds whatever
            // strings those resources contain.
            ResourceManager resources = new ResourceManager("CommonInstallPlugin.Resources.Resources", typeof(Plugin).Assembly);
            Host host = new Host("--feature", Feature);

            // Without the driver file, the feature is shown as disabled with the not-installed
            // text.
            host.Run("SetupLanguageChanged");
            Assert.Contains(string.Format("SetFeatureIsEnabled {0} False: {1}", Feature,
                resources.GetString("IDS_SECURITY_NOT_INSTALLED")), Output.ToString());

            File.WriteAllText(DriverFile, "");
            host.Run("SetupLanguageChanged");
            Assert.Contains(string.Format("SetFeatureInfoForInstall {0}: {1}: {2}", Feature,
                resources.GetString("IDS_SHORT_TITLE_ENABLESECURITY_PAGE"),
                resources.GetString("IDS_ENABLESECURITY_TIPS")), Output.ToString());
            // With the driver present but no security value, the feature is shown but left
            // unselected. The same host keeps its product across runs, so the value written next
            // is what selects it.
            Assert.False(host.Product.IsSelectedFeature(Feature));

            SetValue(Registry.LocalMachine, SecurityKey, Field("securityValueName"), "1");
            host.Run("SetupLanguageChanged");
            Assert.True(host.Product.IsSelectedFeature(Feature));
        }
    }
}
