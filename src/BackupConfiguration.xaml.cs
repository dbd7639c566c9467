/*
 * Supplies an uninstall wizard page that offers a one-click backup of the RSLinx configuration
 * before removal. The host passes in the product and callback objects, and the page shows itself
 * only when that product is selected for uninstall. The button handler finds the install folder in
 * the 32-bit registry view, runs the backup tool there hidden with argument "G", waits for it, and
 * logs the result through the callback.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using IRockwellSetup;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace CommonInstallPlugin
{
    /// <summary>
    /// Interaction logic for BackupConfiguration.xaml
    /// </summary>
    public partial class BackupConfiguration : UserControl, IInstallPage
    {
            /// <summary>
            /// These fields are static, so each new page replaces the product and callback used by
            /// every instance; the constructor sets them before InitializeComponent.
            /// </summary>
            private static IRockwellSetupProduct product = null;
            private static IRockwellSetupCallback pCallBack = null;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="value">IRockwellSetupProduct object for this product</param>
            /// <param name="callBack">Callback for verbosity room</param>
            public BackupConfiguration(IRockwellSetupProduct value, IRockwellSetupCallback callBack)
            {
                pCallBack = callBack;
                product = value;
                InitializeComponent();
                
            }

            #region UI Control functions

            private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
                // ReloadRequired assigns the same three resource strings, so changes to the texts
                // must be made in both places.
                tbContent.Text = CommonInstallPlugin.Resources.Resources.IDS_REMOVE_CONTENT; 
                tbOptionContent.Text = CommonInstallPlugin.Resources.Resources.IDS_CLICK_BACK;
                btnBackup.Content = CommonInstallPlugin.Resources.Resources.IDS_BACK;
            }
            #endregion

            #region IInstallPage Members

            public void SetInstallState()
            {
            }

            public void Reload()
            {
            }

            public bool ShouldReload()
            {
                return true;
            }

            public void ReloadRequired()
            {
                tbContent.Text = CommonInstallPlugin.Resources.Resources.IDS_REMOVE_CONTENT;
                tbOptionContent.Text = CommonInstallPlugin.Resources.Resources.IDS_CLICK_BACK;
                btnBackup.Content = CommonInstallPlugin.Resources.Resources.IDS_BACK;

            }

            public bool ShouldSkip()
            {
                // Returns the negation of the uninstall selection, so the page appears only during
                // an uninstall of this product.
                if(product.IsSelectedForUninstall())
                    return false;
                else
                    return true;
            }

            public bool OnNext()
            {
                return true;
            }
            #endregion
            private void btnBackup_Click(object sender, RoutedEventArgs e)
            {
                BackupUninstall();
            }

            private void BackupUninstall()
            {

                // The 32-bit view is used so the lookup reads the same key a 32-bit install writes
                // on 64-bit Windows; a missing view or key returns silently without running
                // anything.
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
                    ProcessStartInfo FileProcessStartInfo = new ProcessStartInfo();
                    FileProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The path is concatenated directly, so the stored value needs a trailing
                    // separator: "C:\RSLinx\" gives "C:\RSLinx\Backup.exe".
                    FileProcessStartInfo.FileName = string.Format("{0}Backup.exe", location);
                    FileProcessStartInfo.Arguments = "G";
                    newProcess.StartInfo = FileProcessStartInfo;

                    if (newProcess.Start())
                    {
                        // WaitForExit has no timeout, so the click handler blocks until the tool
                        // exits; exit code 0 is logged as success, any other code is logged with
                        // its value.
                        newProcess.WaitForExit();
                        if (newProcess.ExitCode == 0)
                            pCallBack.WriteToLog("Backup Uninstall:backup succeeded.");
                        else
                            pCallBack.WriteToLog("Backup Uninstall:backup failed: ", newProcess.ExitCode.ToString());
                    }
                    else
                    {
                        pCallBack.WriteToLog("CreateProcess on Backup Uninstall:backup failed: ", Marshal.GetLastWin32Error());
                    }

                }
                catch
                {
                    // Exceptions from reading the value, the cast or starting the process are only
                    // logged, never shown to the user.
                    pCallBack.WriteToLog("Exception occurred when back RSLinx configuration.");
                }

                // Reached after both the normal and the catch path, so the process object is
                // disposed either way.
                newProcess.Dispose();
            }
    }
}
