using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using IRockwellSetup;

namespace CommonInstallPlugin
{
    /// <summary>
    /// Entry object called by the setup host at each stage; the stage checks are not mutually
    /// exclusive, so several blocks can run in one call.
    /// </summary>
    public class Plugin
    {
        // to identify whether RSLinx 3.90.00 installed.
        private const string strLinxInstalledKey = "SOFTWARE\\Rockwell Software\\RSLinx\\Last Version";
        private const string strLinxInstalledValueName = "Base Version";
        private const string strLinxInstalledValue = "3.90.00 CPR 9 SR 9";

        // registry key for RSLinx 3.90.00 feature
        private const string strLinxModifyFeatureKey = @"Software\Microsoft\Installer\Features\22604543E5087CC489FC564AE399FCD4";

        // registry key for RSLinx 3.90.00 product
        private const string strLinxModifyProductKey = @"Software\Microsoft\Installer\Products\22604543E5087CC489FC564AE399FCD4";

        // registry key between BootP 4.00.00/4.00.01 and RSLinx 3.90.00
        private const string strBootPDependKey = @"SOFTWARE\Rockwell Software\Setup\CommonInstall\Dependant\{CF75F529-D2D7-4F89-ABBE-B0CC607348EB}";

        /// <summary>
        /// Value name under the BootP dependency key; it is deleted only when its data is one of
        /// the two version strings below.
        /// </summary>
        private const string strBootPDependKeyValueName = @"{34540622-805E-4CC7-98CF-65A43E99CF4D}";

        // v4.00.00 dependency value
        private const string strBootPDependKeyValue1 = @"RSLinx Classic v4.00.00";

        // v4.00.01 dependency value
        private const string strBootPDependKeyValue2 = @"RSLinx Classic v4.00.01";

        private const string strCommonInstallUninstallReg = "SOFTWARE\\Rockwell Software\\Setup\\CommonInstall\\Dependant";

        // Temporary register key upon changing for uninstall
        private const string strClassicTempReg = "Classic_Remove";

        /// <summary>
        /// Set in the post-uninstall stage so that Finalize does not rename back a key that has
        /// already been deleted.
        /// </summary>
        private bool bUninstalRegKeyRemoved = false ; 

        // stage object for PluginSetup
        public static IRockwellSetupStage PluginStage;

        // callback object for RockwellSetup
        public static IRockwellSetupCallback PluginCallback;

        // product object for this MSI
        public static IRockwellSetupProduct PluginProduct;

        /// <summary>
        /// Register key value name used in Security check
        /// </summary>
        private static string securityValueName = "68112182";
        /// <summary>
        /// A security value equal to this, or missing altogether, counts as security disabled; any
        /// other value counts as enabled.
        /// </summary>
        private static string securityValueDisabled = "10043334";

        // Backup file name
        private static string strBackupFileName = @"BackupFromSystemInstall.rsx";

        // Backup file generated
        static bool g_bBackedUpConfig = false;

        /// <summary>
        /// This is the main entry point of CommonInstallPlugin. This function is invoked multiple times during CommonInstallMain.  
        /// </summary> 
        /// <param name="pStage">Object for which stage of the MSI has called this plugin.</param>
        /// <param name="pCallback">Callback object allowing us to communicate back to the CommonInstallMain.</param>
        /// <param name="pProduct">The object wrapping our .msi database.</param>
        /// <returns>Returns true when plugin method completes or false if the plugin has failed to complete.</returns>  
        public bool PerformRockwellSetupAction(IRockwellSetupStage pStage, IRockwellSetupCallback pCallback, IRockwellSetupProduct pProduct)
        {
            // Stored statically so WriteToLog and the helpers can reach the current stage objects
            // without parameters.
            PluginStage = pStage;
            PluginCallback = pCallback;
            PluginProduct = pProduct;
            bool bret = true;
            bool bResult;

            // Initialize renames the Classic dependency key to a temporary name. Finalize renames
            // it back, unless post-uninstall has already deleted it.
            if (pStage.IsStage_Initialize())
            {
                // When RSLinx Classic Commont component uninstalled, the key doesn't exist.
                // Only if RSLinx Classic Commont component install and uninstall, the key exists.
                if (IsRsLinxClassic() && !pCallback.IsRecordMode())
                {
                    // For Upgrade Case, remove the Classoc content, and rename it
                    ModifyUninstallRegistryForClassic();
                }
                if (IsRsLinxClassic() && PluginCallback.IsUninstallMode())
                {
                    // Clearing and then setting the uninstall selection leaves it true; the value
                    // read into bResult is never used.
                    bResult = PluginProduct.IsSelectedForUninstall();
                    PluginProduct.SetSelectedForUninstall(false);
                    PluginProduct.SetSelectedForUninstall(true);
                }
            }

            if (pStage.IsStage_PreConfigureFeatures())
            {
                // The backup page is added on each pre-configure pass, so repeated passes add it
                // again.
                AddBackupPages();
                InstallUIMode mode = pCallback.GetInstallUIMode();
                if (mode == InstallUIMode.INTERACTIVE)
                {
                    SetSecurityFeatureInfo(pProduct);
                }
                if (IsRsLinxClassic() && PluginCallback.IsUninstallMode())
                {
                    bResult = PluginProduct.IsSelectedForUninstall();
                    PluginProduct.SetSelectedForUninstall(false);
                    PluginProduct.SetSelectedForUninstall(true);
                }

                // Returning here means no later stage block runs in this call.
                return bret;
            }
            else if (pStage.IsStage_SetupLanguageChanged())
            {
                InstallUIMode mode = pCallback.GetInstallUIMode();
                if (mode == InstallUIMode.INTERACTIVE)
                {
                    SetSecurityFeatureInfo(pProduct);
                }
                return bret;
            }
            else if (pStage.IsStage_InUpgradeBeforeInstall())
            {
                //begin to remove BootP and RSLC denpendency registry key value
                bool bflag = IsBootPLinxDependKeyExist();
                // Only deleted when the data matches v4.00.00 or v4.00.01, so dependency values
                // written by other versions stay.
                if (bflag)
                {
                    Plugin.WriteToLog("Begin to remove BootP and RSLC dependency registry key value.");
                    bResult = false;
                    bResult = Regedit.DeleteRegistryKeyValue("HKLM", strBootPDependKey, strBootPDependKeyValueName, false);
                    Plugin.WriteToLog("End to remove BootP and RSLC dependency registry key value, result: ", bResult);
                }
            }

            if (pStage.IsStage_PreInstall())
            {
                InstallUIMode mode = pCallback.GetInstallUIMode();

                // Silent runs have no feature page, so security follows the earlier registry
                // setting; interactive runs follow the user's EnableSecurity choice.
                if (InstallUIMode.INTERACTIVE != mode)
                {
                    if (pProduct.IsSelectedForInstall())
                    {
                        if (IsRSSecurityEmulatorInstalled())
                        {
                            if (IsSecurityEnabledBefore())
                            {
                                pProduct.SetMsiProperty(MsiPropertyType.MSI_CUSTOMACTIONDATA, "ENABLERSLINXSECURITY=\"Yes\"");
                                Plugin.WriteToLog("Silent Install mode: SetMsiProperty ENABLERSLINXSECURITY=Yes");
                            }
                        }

                    }
                }

                else
                {
                    if (pProduct.IsSelectedForInstall())
                    {
                        if (pProduct.IsSelectedFeature("EnableSecurity") != false)
                        {
                            if (IsRSSecurityEmulatorInstalled())
                            {
                                pProduct.SetMsiProperty(MsiPropertyType.MSI_CUSTOMACTIONDATA, "ENABLERSLINXSECURITY=\"Yes\"");
                                Plugin.WriteToLog("Install mode: SetMsiProperty ENABLERSLINXSECURITY=Yes");
                            }
                        }
                    }
                }


                // RSLinx must be stopped before its configuration is backed up; if it cannot be
                // stopped, no backup is made and post-install will not restore.
                bool bStopped = StopRSLinx(pCallback);
                if (bStopped == true)
                {
                    // store the Configuration
                    SaveRSLinxConfiguration(pProduct, pCallback);
                }
                else // Unable to stop RSLinx at all. Do something now.
                {
                    Plugin.WriteToLog("Failed to stop RSLinx Classic finally for PreInsatll");
                }


                // check whether RSLinx 3.90.00 is installed.
                bool bCheckRSLinx390InstalledFlag = IsLinx390Installed();
                // The old 3.90.00 installer keys are removed from HKCU only when its version
                // string is found under HKLM.
                if (bCheckRSLinx390InstalledFlag)
                {
                    // remove the registry key of RSLinx 3.90.00
                    RemoveRegistryKey();
                }
            }
            if (pStage.IsStage_PreModify())
            {
                InstallUIMode mode = pCallback.GetInstallUIMode();

                if (InstallUIMode.INTERACTIVE != mode)
                {
                    if (pProduct.IsSelectedForModify())
                    {
                        if (IsRSSecurityEmulatorInstalled())
                        {
                            if (IsSecurityEnabledBefore())
                            {
                                pProduct.SetMsiProperty(MsiPropertyType.MSI_CUSTOMACTIONDATA, "ENABLERSLINXSECURITY=\"Yes\"");
                                Plugin.WriteToLog("Silent Modify mode: SetMsiProperty ENABLERSLINXSECURITY=Yes");
                            }
                        }

                    }
                }

                else
                {
                    if (pProduct.IsSelectedForModify())
                    {
                        if (pProduct.IsSelectedFeature("EnableSecurity") != false)
                        {
                            if (IsRSSecurityEmulatorInstalled())
                            {
                                pProduct.SetMsiProperty(MsiPropertyType.MSI_CUSTOMACTIONDATA, "ENABLERSLINXSECURITY=\"Yes\"");
                                Plugin.WriteToLog("Modify mode: SetMsiProperty ENABLERSLINXSECURITY=Yes");
                            }
                        }
                    }
                }

            }
            // Runs only if the pre-install backup succeeded in this process, because
            // g_bBackedUpConfig is static and set only there.
            if (pStage.IsStage_PostInstall())
            {
                if (g_bBackedUpConfig)
                {
                    // The new install may have started RSLinx, so it is stopped again before the
                    // restore writes its configuration.
                    bool bStopped = StopRSLinx(pCallback);
                    if (bStopped == true)
                    {
                        // Restore the Configuration
                        RestoreRSLinxConfiguration(pProduct, pCallback);

                        try
                        {
                            //
                            // RSLinx should only be started during application install
                            // ( feature install ) NOT during technology install
                            //
                            Object RSLinxInstance = StartRSLinx(pProduct, pCallback);
                            if (RSLinxInstance != null)
                            {
                                Plugin.WriteToLog("Start RSLinx: succeeded.");
                            }
                            else
                            {
                                // CreateInstance throws on failure rather than returning null;
                                // null here means the ProgID was not registered.
                                Plugin.WriteToLog("Start RSLinx: CoCreateInstance failed.", Marshal.GetLastWin32Error());
                            }
                        }
                        catch
                        {
                            Plugin.WriteToLog("Failed to start RSLinx Classic finally for PostInsatll");

                        }
                    }
                    else // Unable to stop RSLinx at all. Do something now.
                    {
                        Plugin.WriteToLog("Failed to stop RSLinx Classic finally for PostInsatll");
                    }

                }
            }

            // The temporary key is deleted after uninstall so that Finalize has nothing to rename
            // back.
            if (pStage.IsStage_PostUnistall())
            {
                if (IsRsLinxClassic() && !pCallback.IsRecordMode())
                {
                    RemoveUninstallRegistryKey();
                    bUninstalRegKeyRemoved = true;
                }
            }
            if (pStage.IsStage_Finalize())
            {
                if (IsRsLinxClassic() && !pCallback.IsRecordMode())
                {
                    if (!bUninstalRegKeyRemoved)
                    {
                        RecoverUninstallRegistryForClassic();
                    }
                }
            }
            return bret;
        }

        /// <summary>
        /// Modify the Uninstall Key To Temperary key, for backing up
        /// </summary> 
        private void ModifyUninstallRegistryForClassic()
        {
            // The upgrade code names this product's dependency subkey under the CommonInstall
            // Dependant key.
            string productGuid = PluginProduct.GetUpgradeCode();
            if (Regedit.IsRegistryKeyExist("HKLM", strCommonInstallUninstallReg, productGuid))
            {
                Regedit.RenameRegistry("HKLM", strCommonInstallUninstallReg, productGuid, strClassicTempReg);
            }
        }

        /// <summary>
        /// Recover the uninstall Registry key from the dependancy one to originnal key 
        /// </summary> 
        private void RecoverUninstallRegistryForClassic()
        {
            if (Regedit.IsRegistryKeyExist("HKLM", strCommonInstallUninstallReg, strClassicTempReg))
            {
                Regedit.RenameRegistry("HKLM", strCommonInstallUninstallReg, strClassicTempReg, PluginProduct.GetUpgradeCode());
            }
        }

        /// <summary>
        /// Remove the temperary Register from the Uninstall Registry Key
        /// </summary> 
        private void RemoveUninstallRegistryKey()
        {
            if (Regedit.IsRegistryKeyExist("HKLM", strCommonInstallUninstallReg, strClassicTempReg))
            {
                string strTempKey = strCommonInstallUninstallReg + "\\" + strClassicTempReg;
                Regedit.DeleteRegistryKey("HKLM", strTempKey, false);
            }
        }

        /// <summary>
        /// Check if RSLinx Classic product
        /// </summary> 
        private bool IsRsLinxClassic()
        {
            // A substring match, so any bundle name containing "RSLinx Classic" counts.
            string strProduct = PluginCallback.GetSoftwareBundleProductName();
            if (strProduct.Contains("RSLinx Classic"))
            {
                return true;
            }
            return false;
        }

        ///<summary>
        /// This function is used to set the security feature
        ///</summary>
        public void SetSecurityFeatureInfo(IRockwellSetupProduct pProduct)
        {
            // Without SentinelClient.dll the feature is disabled and shown with an explanation;
            // with it, the default selection mirrors the earlier setting.
            if (IsRSSecurityEmulatorInstalled())
            {
                string Title = Resources.Resources.IDS_SHORT_TITLE_ENABLESECURITY_PAGE;
                string Tips = Resources.Resources.IDS_ENABLESECURITY_TIPS;
                pProduct.SetFeatureInfoForInstall("EnableSecurity", Title, Tips);

                if (IsSecurityEnabledBefore())
                {
                    pProduct.SetFeatureIsSelected("EnableSecurity", true);
                }
                else
                {
                    pProduct.SetFeatureIsSelected("EnableSecurity", false);
                }
            }
            else
            {
                string strSelectionDetails = Resources.Resources.IDS_SECURITY_NOT_INSTALLED;
                pProduct.SetFeatureIsEnabled("EnableSecurity", false, strSelectionDetails);
            }
        }

        ///<summary>
        /// This function is used to check whether enable security before.
        ///</summary>
        public static bool IsSecurityEnabledBefore()
        {
            //Default Configuration, this is disable security.
            bool bRet = false;

            // Both early returns treat a missing key as security disabled.
            RegistryKey localMachine32View =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (localMachine32View == null)
                return false;

            RegistryKey key = localMachine32View.OpenSubKey(@"SOFTWARE\Rockwell Software\RSLinx", false);
            if (key == null)
            {
                localMachine32View.Close();
                return false;
            }

            object objVal = key.GetValue(securityValueName);
            string val = objVal == null ? securityValueDisabled : objVal.ToString();

            //if not equal "disable", return true and enable security
            if (val.CompareTo(securityValueDisabled) != 0)
            {
                bRet = true;
            }

            key.Close();

            localMachine32View.Close();

            return bRet;
        }

        /// <summary>
        /// This function is used to stop the RSLinx Classic application service
        /// and the the CoreLinx service if present.
        /// </summary>  
        /// <param name="pCallback">Callback object allowing us to communicate back to the CommonInstallMain.</param>
        /// <returns>Returns true when plugin method completes or false if the plugin has failed to complete.</returns>
        private bool StopRSLinx(IRockwellSetupCallback pCallback)
        {
            // Shutdown escalates in three steps: stop the service for up to 3000 ms, then send
            // WM_CLOSE and poll five times at one-second intervals, then kill the process and poll
            // five more times. bRetStatus is true while the process is still running.
            string ImageName = "RSLINX";
            bool bRetStatus = ProcessTermination.DoesProcessExist(ImageName);

            if (bRetStatus == true)
            {
                // StopService returning true means stopped, so the value is inverted to keep
                // "still running" semantics.
                bRetStatus = !ProcessTermination.StopService("RSLinx", 3000);
                if (bRetStatus == false)
                {
                    Plugin.WriteToLog("RSLinx Classic service stopped successfully");
                }
            }

            // If the process was never found, or the service stop worked, no WM_CLOSE is sent and
            // both poll loops exit at once.
            if (bRetStatus == true)
            {
                ProcessTermination.SendWMClose(ImageName);
            }
            // Check to see if WM_CLOSE worked first
            int TryCount = 0;

            while (bRetStatus == true && TryCount < 5)
            {
                if ((bRetStatus = ProcessTermination.DoesProcessExist(ImageName)) == false)
                    break;
                Plugin.WriteToLog("Waiting post WM_CLOSE to RSLinx");
                //
                // Give it a chance to finish shutting down
                //
                System.Threading.Thread.Sleep(1000);
                ++TryCount;
            }

            //
            // Kill the processes if they are still running.
            // Use the ImageName or the PorcessID extensions to kill a particular RSLinx process
            //
            if (ProcessTermination.DoesProcessExist(ImageName))
            {
                // The kill is attempted whenever the process still exists, even if the earlier
                // loops cleared bRetStatus.
                bRetStatus = !ProcessTermination.KillProcess(ImageName);
            }

            TryCount = 0;
            while (bRetStatus == true && TryCount < 5)
            {
                if ((bRetStatus = ProcessTermination.DoesProcessExist(ImageName)) == false)
                    break;
                Plugin.WriteToLog("Waiting post Kill Process to RSLinx", bRetStatus);
                //
                // Give it a chance to finish being killed
                //
                System.Threading.Thread.Sleep(1000);
                ++TryCount;
            }

            if (bRetStatus == true)
            {
                Plugin.WriteToLog("Unable to stop RSLinx Classic by any means");
            }
            else
            {
                Plugin.WriteToLog("RSLinx Classic application stopped successfully (via message)");
            }

            // Inverted, so true means RSLinx is no longer running. The success log says "via
            // message" even when a kill was needed.
            return !bRetStatus;
        }

        /// <summary>
        /// This function is used to save the RSLx configration
        /// </summary>  
        /// <param name="pProduct">The object wrapping our .msi database.</param>
        /// <param name="pCallback">Callback object allowing us to communicate back to the CommonInstallMain.</param>
        private void SaveRSLinxConfiguration(IRockwellSetupProduct pProduct, IRockwellSetupCallback pCallback)
        {
            // Backup runs only for upgrades, because a fresh install has no earlier configuration
            // to save.
            if (pProduct.IsUpgrade())
            {
                //
                // Is software currently installed on system? Check the registry install path value.
                // 
                RegistryKey localMachine32View =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (localMachine32View == null)
                    return;
                RegistryKey rk = localMachine32View.OpenSubKey(@"SOFTWARE\Rockwell Software\RSLinx\Installation Path", false);
                if (rk == null)
                {
                    localMachine32View.Close();
                    return;
                }

                Process newProcess = new Process();
                try
                {
                    object value = rk.GetValue("Path");
                    String location = (string)value;
                    rk.Close();
                    localMachine32View.Close();

                    // Need to delete old config if it's there
                    System.IO.File.Delete(GetRSLinxBackupFileLocation());

                    ProcessStartInfo FileProcessStartInfo = new ProcessStartInfo();
                    FileProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    FileProcessStartInfo.FileName = string.Format("{0}backupcmd.exe", location);
                    FileProcessStartInfo.Arguments = (string.Format("-b -f:\"{0}\" -o -c", GetRSLinxBackupFileLocation()));
                    newProcess.StartInfo = FileProcessStartInfo;

                    if (newProcess.Start())
                    {
                        // Waits at most 30 seconds. If the tool is still running, ExitCode throws
                        // and the catch logs the failure, leaving the flag false.
                        newProcess.WaitForExit(30*1000);
                        if (newProcess.ExitCode == 0)
                        {
                            Plugin.WriteToLog("Backupcmd:backup succeeded.");
                            // This is the only place the flag is set; post-install restore depends
                            // on it.
                            g_bBackedUpConfig = true;
                        }
                        else
                        {
                            Plugin.WriteToLog("Backupcmd:backup failed: ", newProcess.ExitCode.ToString());
                        }
                    }
                    else
                    {
                        Plugin.WriteToLog("CreateProcess on Backupcmd:backup failed: ", Marshal.GetLastWin32Error());
                    }

                }
                catch
                {
                    pCallback.WriteToLog("Exception occurred when saving RSLinx configuration.");
                }

                newProcess.Dispose();
            }
        }

        /// <summary>
        /// The same temp-folder path is used for backup, restore and the existence check, so all
        /// three must resolve it identically.
        /// </summary>
        private string GetRSLinxBackupFileLocation()
        {
            
            String strTempFolder = System.IO.Path.GetTempPath();
            
            // GetTempPath does not return null, so this fallback branch is not reached.
            if(strTempFolder == null) strTempFolder = Environment.SpecialFolder.Windows + @"temp\";

            string strBackupPath = strTempFolder + Plugin.strBackupFileName;

            return strBackupPath;
        }

        /// <summary>
        /// This function is used to restore the RSLinx configration
        /// </summary>  
        /// <param name="pProduct">The object wrapping our .msi database.</param>
        /// <param name="pCallback">Callback object allowing us to communicate back to the CommonInstallMain.</param>
        private void RestoreRSLinxConfiguration(IRockwellSetupProduct pProduct, IRockwellSetupCallback pCallback)
        {
             RegistryKey localMachine32View =
                   RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (localMachine32View == null)
                return;
            RegistryKey rk = localMachine32View.OpenSubKey(@"SOFTWARE\Rockwell Software\RSLinx\Installation Path", false);
            if (rk == null)
            {
                localMachine32View.Close();
                return;
            }

            Process newProcess = new Process();
            try
            {
                object value = rk.GetValue("Path");
                String location = (string)value;
                rk.Close();
                localMachine32View.Close();

                // If the file is gone between backup and restore, the restore is skipped and the
                // early return disposes the process itself.
                if (!File.Exists(GetRSLinxBackupFileLocation()))
                {
                    Plugin.WriteToLog("The backed-up RSLinx configuration no longer exists at ",
                        GetRSLinxBackupFileLocation() ,
                        ".  Exiting");
   
                    newProcess.Dispose();
                    return;
                }

                ProcessStartInfo FileProcessStartInfo = new ProcessStartInfo();
                FileProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                FileProcessStartInfo.FileName = string.Format("{0}backupcmd.exe", location);
                FileProcessStartInfo.Arguments = (string.Format("-r -f:\"{0}\" -i", GetRSLinxBackupFileLocation()));
                Plugin.WriteToLog(
                    FileProcessStartInfo.FileName, " "
                    , FileProcessStartInfo.Arguments
                    );
                newProcess.StartInfo = FileProcessStartInfo;

                if (newProcess.Start())
                {
                    // As with backup, the wait lasts at most 30 seconds; a hang makes ExitCode
                    // throw into the catch.
                    newProcess.WaitForExit(30 * 1000);
                    if (newProcess.ExitCode == 0)
                        Plugin.WriteToLog("Backupcmd:restore succeeded.");
                    else
                        Plugin.WriteToLog("Backupcmd:restore failed: ", newProcess.ExitCode.ToString());
                }
                else
                {
                    Plugin.WriteToLog("CreateProcess on Backupcmd:restore failed: ", Marshal.GetLastWin32Error());
                }

            }
            catch
            {
                pCallback.WriteToLog("Exception occurred when restoring RSLinx configuration.");
            }

            newProcess.Dispose();
        }

        /// <summary>
        /// This function is used to start RSLinx Classic application
        /// </summary>  
        /// <param name="pProduct">The object wrapping our .msi database.</param>
        /// <param name="pCallback">Callback object allowing us to communicate back to the CommonInstallMain.</param>
        private object StartRSLinx(IRockwellSetupProduct pProduct, IRockwellSetupCallback pCallback)
        {
            object RSLinx = null;
            // Starting RSLinx through its COM ProgID launches the registered server; the returned
            // object is only checked for null.
            Type oRSLinxType = Type.GetTypeFromProgID("RSLinx.RSLinx.1");
            if (oRSLinxType != null)
            {
                RSLinx = Activator.CreateInstance(oRSLinxType);
            }
            return RSLinx;

        }

        /// <summary>
        /// This function is used to check whether Rockwell Securtiy driver Sentinel is installed.
        ///</summary>
        private bool IsRSSecurityEmulatorInstalled()
        {
            // The 32-bit system folder is checked, so on 64-bit Windows the DLL must be present in
            // SysWOW64.
            string SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

            string strFilePath = SystemPath + @"\SentinelClient.dll";

            bool bRet = File.Exists(strFilePath);

            return bRet;
        }

        /// <summary>
        /// write information to setup Log
        /// </summary> 
        public static void WriteToLog(params object[] obj)
        {
            // Nothing is logged before the first PerformRockwellSetupAction call sets the
            // callback.
            if (PluginCallback != null)
            {
                // Arguments are appended with no separators, so callers supply their own spacing;
                // null entries add nothing.
                StringBuilder strLog = new StringBuilder("[RSLinxSetupPlugin]:\t");
                foreach (object o in obj)
                    strLog.Append(o);

                PluginCallback.WriteToLog(strLog.ToString());
            }
        }

        /// <summary>
        /// check whether RSLinx 3.90.00 is installed.
        /// </summary> 
        private bool IsLinx390Installed()
        {
            //default, RSLinx 3.90.00 is not installed.
            bool bInstalled;
            Plugin.WriteToLog("Begin to check whether RSLinx 3.90.00 installed.");
            bInstalled = false;
            bInstalled = Regedit.IsRegistryValueExist("HKLM", strLinxInstalledKey, strLinxInstalledValueName, strLinxInstalledValue, false);
            Plugin.WriteToLog("End to check whether RSLinx 3.90.00 installed, result: ", bInstalled);
            return bInstalled;
        }

        /// <summary>
        /// remove registry key of RSLinx 3.90.00.
        /// </summary> 
        private void RemoveRegistryKey()
        {
            bool bResult;
            Plugin.WriteToLog("Begin to remove RSLinx 3.90.00 registry key.");
            bResult = false;
            // The product key is removed only if the feature key delete succeeded, and the result
            // reports the last attempt.
            bResult = Regedit.DeleteRegistryKey("HKCU", strLinxModifyFeatureKey, true);
            if (bResult)
            {
                bResult = Regedit.DeleteRegistryKey("HKCU", strLinxModifyProductKey, true);
            }
            Plugin.WriteToLog("End to remove RSLinx 3.90.00 registry key, result: ", bResult);
        }

        public bool AddBackupPages()
        {

            BackupConfiguration backup = new BackupConfiguration(PluginProduct, PluginCallback);
            PluginProduct.AddPluginPageForUninstall(backup);
            return true;
        }
        /// <summary>
        /// check whether Common Install dependency reigstry exist between BOOTP and RSLinx 4.00.00/4.00.01.
        /// </summary>
        private bool IsBootPLinxDependKeyExist()
        {
            Plugin.WriteToLog("Begin to check whether Common Install dependency reigstry exist between BOOTP and RSLinx 4.00.00/4.00.01");
            bool bValueExist = false;
            // The second version string is checked only when the first is not found.
            bValueExist = Regedit.IsRegistryValueExist("HKLM", strBootPDependKey, strBootPDependKeyValueName, strBootPDependKeyValue1, false);
            if (!bValueExist)
            {
                bValueExist = Regedit.IsRegistryValueExist("HKLM", strBootPDependKey, strBootPDependKeyValueName, strBootPDependKeyValue2, false);

            }
            Plugin.WriteToLog("End to to check whether Common Install dependency registry exist between BOOTP and RSLinx 4.00.00/4.00.01, result: ", bValueExist);
            return bValueExist;
         }
        
    }
}
