/*
 * Reads, deletes, copies and renames keys and values in the Windows registry through
 * Microsoft.Win32. Callers name a hive with a short string, which GetKeyClassFromString turns into
 * a RegistryHive. OpenRootKey opens that hive in the 64-bit or 32-bit view, and OpenRegistryKey
 * opens the subkey for writing or returns null when it is missing. Each public operation opens and
 * closes its own keys. RenameRegistry and IsRegistryKeyExist always use the 32-bit view, and the
 * others default to 64-bit. A rename is a recursive copy of the key, followed by deleting the old
 * tree.
 */
using System;
using Microsoft.Win32;

namespace CommonInstallPlugin
{
    public class Regedit
    {
        private const string RegKeyClassStringLocalMachine = "HKLM";
        private const string RegKeyClassStringClassesRoot = "HKCR";
        private const string RegKeyClassStringCurrentUser = "HKCU";


        /// <summary>
        /// The match is exact and case-sensitive; any other string, such as "hklm", "HKU" or null,
        /// falls back to LocalMachine.
        /// </summary>
        public static RegistryHive GetKeyClassFromString(string strRegClassString)
        {
            RegistryHive keyClass = RegistryHive.LocalMachine;
            switch (strRegClassString)
            {
                case RegKeyClassStringLocalMachine:
                    keyClass = RegistryHive.LocalMachine;
                    break;
                case RegKeyClassStringClassesRoot:
                    keyClass = RegistryHive.ClassesRoot;
                    break;
                case RegKeyClassStringCurrentUser:
                    keyClass = RegistryHive.CurrentUser;
                    break;
            }

            return keyClass;
        }


        public static RegistryKey OpenRootKey(string strRoot, bool bIsRegistryView64 = true)
        {
            RegistryHive hiveRootKey = GetKeyClassFromString(strRoot);
            // The 64-bit view is the default; false selects the 32-bit view, in which on 64-bit
            // Windows reads under HKLM\Software are redirected to the WOW6432Node branch.
            RegistryView registryView = RegistryView.Registry64;
            if (!bIsRegistryView64)
            {
                registryView = RegistryView.Registry32;
            }

            RegistryKey rootKey = RegistryKey.OpenBaseKey(hiveRootKey, registryView);
            return rootKey;
        }

        public static RegistryKey OpenRegistryKey(RegistryKey rootKey, string strKey, bool bIsRegistryView64 = true)
        {
            // A null root is passed through as null, so callers can chain the two opens without a
            // check of their own.
            if (rootKey == null)
            {
                return null;
            }

            // The subkey is opened writable, which the delete and rename callers need; a missing
            // key yields null after a report through Plugin.WriteToLog.
            RegistryKey registryKey = rootKey.OpenSubKey(strKey, true);
            if (registryKey == null)
            {
                Plugin.WriteToLog(strKey, " doesn't find.");
                return null;
            }

            return registryKey;
        }

        public static bool DeleteRegistryKey(string strRoot, string strkey, bool bIsRegistryView64 = true)
        {
            Plugin.WriteToLog("Begin to delete registry key ", strkey, " under ", strRoot);
            bool ret = true;
            RegistryKey rootKey = OpenRootKey(strRoot, bIsRegistryView64);
            // The subkey is opened only to confirm that it exists; it is closed before
            // DeleteSubKeyTree, so its handle is not held while the tree is removed.
            RegistryKey registryKey = OpenRegistryKey(rootKey, strkey, bIsRegistryView64);
            // When the key is absent nothing is deleted and ret stays true, so a missing key
            // counts as success.
            if (registryKey != null)
            {
                try
                {
                    registryKey.Close();
                    // DeleteSubKeyTree removes the key with all its subkeys and values; any
                    // failure, such as denied access, is caught, reported and turned into false.
                    rootKey.DeleteSubKeyTree(strkey);
                }
                catch (Exception e)
                {
                    ret = false;
                    Plugin.WriteToLog("Failed to delete SubKeyTree: ", strkey, ". Exception message: ", e.Message);
                }
                registryKey.Close();
            }

            if (rootKey != null)
            {
                rootKey.Close();
            }

            Plugin.WriteToLog("End to delete registry key, result: ", ret);

            return ret;
        }

        public static bool DeleteRegistryKeyValue(string strRoot, string strkey, string strkeyValue, bool bIsRegistryView64 = true)
        {
            Plugin.WriteToLog("Begin to delete registry key ", strkeyValue, " under ", strRoot, @"\", strkey);
            bool ret = true;
            RegistryKey rootKey = OpenRootKey(strRoot, bIsRegistryView64);
            RegistryKey registryKey = OpenRegistryKey(rootKey, strkey, bIsRegistryView64);
            // A missing key leaves ret true, while a missing value makes DeleteValue throw, so
            // that case is reported and gives false.
            if (registryKey != null)
            {
                try
                {
                    registryKey.DeleteValue(strkeyValue);
                    registryKey.Close();
                }
                catch (Exception e)
                {
                    ret = false;
                    Plugin.WriteToLog("Failed to delete registry key value: ", strkeyValue, "under", strkey, ". Exception message: ", e.Message);
                }
                registryKey.Close();
            }

            if (rootKey != null)
            {
                rootKey.Close();
            }

            Plugin.WriteToLog("End to delete registry key value, result: ", ret);

            return ret;
        }

        public static bool IsRegistryValueExist(string strRoot, string strKey, string strValueName, string strValue, bool bIsRegistryView64 = true)
        {
            Plugin.WriteToLog("Begin to check registry value exist.");
            bool ret = false;
            RegistryKey rootKey = OpenRootKey(strRoot, bIsRegistryView64);
            RegistryKey registryKey = OpenRegistryKey(rootKey, strKey, bIsRegistryView64);
            // A missing key gives false after only the root is closed.
            if (registryKey == null)
            {
                Plugin.WriteToLog("Could not find registry key: ", strKey);
                rootKey.Close();
                return ret;
            }

            Plugin.WriteToLog("Find registry key: ", strKey);

            var valueNames = registryKey.GetValueNames();
            // Value names are matched ignoring case, so "Version" matches "VERSION"; the data is
            // turned into text and also compared ignoring case, so a DWORD of 1 matches "1".
            for (int i = 0; i < valueNames.Length; ++i)
            {
                if (string.Compare(valueNames[i], strValueName, true) == 0)
                {
                    // GetValue uses the caller's spelling, which still finds the value because
                    // registry names are case-insensitive.
                    string valueString = registryKey.GetValue(strValueName).ToString();
                    Plugin.WriteToLog("Get registry value ", valueString, " from ", strValueName);
                    if (string.Compare(valueString, strValue, true) == 0)
                    {
                        Plugin.WriteToLog("Find it!");
                        ret = true;
                        break;
                    }
                }
            }

            registryKey.Close();
            rootKey.Close();
            Plugin.WriteToLog("End to check registry value exist. result: ", ret);

            return ret;
        }

        /// <summary>
        /// rename registry name.
        /// </summary>
        /// <param name="strRoot">root key</param>
        /// <param name="strParentKey">parent path of the registry to be renamed </param>
        /// <param name="strOldKeyName">registry name to be renamed</param>
        /// <param name="strNewKeyName">new registry name</param>
        public static void RenameRegistry(string strRoot, string strParentKey, string strOldKeyName, string strNewKeyName) 
        {
            // The root is always opened in the 32-bit view here, unlike the delete methods, which
            // default to 64-bit.
            RegistryKey rootKey = OpenRootKey(strRoot, false);
            RegistryKey parentKey = OpenRegistryKey(rootKey, strParentKey, true);
            try
            {
                if (parentKey != null)
                {
                    // The rename has no return value. A missing old key is skipped quietly, but an
                    // error while copying or deleting is passed up to the caller, after the keys
                    // are closed.
                    RenameSubKey(parentKey, strOldKeyName, strNewKeyName);                
                }
            }
            finally
            {
                if (parentKey != null)
                {
                    parentKey.Close();
                }

                if (rootKey != null) 
                {
                    rootKey.Close();
                }
            }
           
        }


        /// <summary>
        /// rename a child key
        /// </summary>
        /// <param name="parentKey">parent path of the registry to be renamed</param>
        /// <param name="subKeyName">child key to be renamed</param>
        /// <param name="newSubKeyName">new child key</param>
        private static void RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // Copying before deleting means an exception during the copy leaves the old key in
            // place; the false argument makes the delete do nothing when the old key does not
            // exist, which also covers a source that CopyKey skipped as missing.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName, false);
        }
        /// <summary>
        /// copy key
        /// </summary>
        /// <param name="parentKey">parent path of the registry to be renamed</param>
        /// <param name="keyNameToCopy">registry name to be renamed</param>
        /// <param name="newKeyName">new registry name</param>
        private static void CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            RegistryKey destinationKey;
            // The source is opened read-only, since it is only read; a missing source ends the
            // copy with nothing created.
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);
            if (sourceKey == null)
            {
                return;
            }
            
            // CreateSubKey opens the key if it already exists, so copied values overwrite
            // same-named values in it and any other values and subkeys it holds remain.
            destinationKey = parentKey.CreateSubKey(newKeyName);
            RecurseCopyKey(sourceKey, destinationKey);
            if (destinationKey != null)
            {
                destinationKey.Close();
            }

            if (sourceKey != null)
            {
                sourceKey.Close();
            }
        }

        /// <summary>
        /// recurion a key to copy the keyvalue
        /// </summary>
        /// <param name="sourceKey">source key</param>
        /// <param name="destinationKey">destinationKey key</param>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // Each value keeps its original kind and data, so strings stay strings, numbers stay
            // numbers and expandable strings stay unexpanded after the copy.
            string[] valueNames = sourceKey.GetValueNames();
            for (int i = 0; i < valueNames.Length; i++)
            {
                string valueName = valueNames[i];
                Object objValueData = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var objValueKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValueData, objValueKind);
            }
            // Subkeys are copied depth-first: each child is created under the destination and
            // filled by a recursive call before the next sibling is copied, and both child handles
            // are closed before moving on.
            string[] sSubKeys = sourceKey.GetSubKeyNames();
            for (int i = 0; i < sSubKeys.Length; i++)
            {
                string keyName = sSubKeys[i];
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(keyName);
                RegistryKey destSubKey = destinationKey.CreateSubKey(keyName);
                RecurseCopyKey(sourceSubKey, destSubKey);
                if (destSubKey != null)
                {
                    destSubKey.Close();
                }

                if (sourceSubKey != null)
                {
                    sourceSubKey.Close();
                }
            }
        }

        /// <summary>
        /// judge registry key exist or not
        /// </summary>
        /// <param name="strRoot"> Root Key </param>
        /// <param name="strParentKey">parent path of the registry </param>
        /// <param name="strSubKey">key to be validated</param>
        /// <returns>exist(true) or not (false)</returns>
        internal static bool IsRegistryKeyExist(string strRoot, string strParentKey, string strSubKey)
        {
            RegistryKey rootKey = OpenRootKey(strRoot, false);
            // For example, parent "Software\Example" and subkey "Tool" give
            // "Software\Example\Tool", looked up in the 32-bit view.
            string strKey = strParentKey + "\\" + strSubKey;
            RegistryKey registryKey = OpenRegistryKey(rootKey, strKey, true);
            // The root is closed at once, since only the subkey's handle is still needed; a null
            // result, reported by OpenRegistryKey, means the key was not found.
            rootKey.Close();
            if (registryKey != null)
            {
                registryKey.Close();
                return true;
            }
            else return false;
        }
    }
}
