// Stand-in for the setup host's interface assembly, which the host ships and this project can't
// have: only the types and members that the plug-in calls, as it calls them.
namespace IRockwellSetup
{
    public enum InstallUIMode
    {
        INTERACTIVE,
        SILENT
    }

    public enum MsiPropertyType
    {
        MSI_CUSTOMACTIONDATA
    }

    /// <summary>The stage of the install that the host is calling the plug-in at.</summary>
    public interface IRockwellSetupStage
    {
        bool IsStage_Initialize();
        bool IsStage_PreConfigureFeatures();
        bool IsStage_SetupLanguageChanged();
        bool IsStage_InUpgradeBeforeInstall();
        bool IsStage_PreInstall();
        bool IsStage_PreModify();
        bool IsStage_PostInstall();
        bool IsStage_PostUnistall();
        bool IsStage_Finalize();
    }

    /// <summary>The host's side of the run: its mode and its log.</summary>
    public interface IRockwellSetupCallback
    {
        bool IsRecordMode();
        bool IsUninstallMode();
        InstallUIMode GetInstallUIMode();
        string GetSoftwareBundleProductName();
        void WriteToLog(string text);
        void WriteToLog(string text, string more);
        void WriteToLog(string text, int number);
    }

    /// <summary>The product being set up, as the host shows it to the plug-in.</summary>
    public interface IRockwellSetupProduct
    {
        bool IsSelectedForInstall();
        bool IsSelectedForModify();
        bool IsSelectedForUninstall();
        void SetSelectedForUninstall(bool selected);
        bool IsUpgrade();
        string GetUpgradeCode();
        bool IsSelectedFeature(string feature);
        void SetFeatureIsSelected(string feature, bool selected);
        void SetFeatureIsEnabled(string feature, bool enabled, string details);
        void SetFeatureInfoForInstall(string feature, string title, string tips);
        void SetMsiProperty(MsiPropertyType type, string value);
        void AddPluginPageForUninstall(IInstallPage page);
    }

    /// <summary>A page that the plug-in adds to the host's wizard.</summary>
    public interface IInstallPage
    {
        void SetInstallState();
        void Reload();
        bool ShouldReload();
        void ReloadRequired();
        bool ShouldSkip();
        bool OnNext();
    }
}
