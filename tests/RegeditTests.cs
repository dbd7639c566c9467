/*
 * Checks Regedit's static helpers on the test registry's LocalMachine hive, which the helpers name
 * "HKLM". The tests work under a key below Vendor, so the base class's cleanup removes it. They
 * cover answers for missing keys and values, text comparison of value data, and a rename that
 * moves a whole subtree.
 */
using Microsoft.Win32;
using Xunit;

namespace CommonInstallPlugin.Tests
{
    /// <summary>The rules of the registry helpers that the stages rest on.</summary>
    public class RegeditTests : PluginTest
    {
        private const string Parent = Vendor + @"\Rules";

        [Fact]
        public void MissingKeysAndValuesAreAnswered()
        {
            // The parent exists with one value, so the calls below can tell a missing subkey from
            // a missing value.
            SetValue(Registry.LocalMachine, Parent, "Name", "Data");

            Assert.False(Regedit.IsRegistryValueExist("HKLM", Parent + @"\Missing", "Name", "Data"));
            Assert.False(Regedit.IsRegistryValueExist("HKLM", Parent, "Missing", "Data"));
            // Deleting a missing key, or a value under a missing key, counts as success, while a
            // missing value under an existing key gives false.
            Assert.True(Regedit.DeleteRegistryKey("HKLM", Parent + @"\Missing"));
            Assert.True(Regedit.DeleteRegistryKeyValue("HKLM", Parent + @"\Missing", "Name"));
            Assert.False(Regedit.DeleteRegistryKeyValue("HKLM", Parent, "Missing"));
            // Renaming from a missing subkey, or under a missing parent, must not throw; the
            // assert covers only the first call's target.
            Regedit.RenameRegistry("HKLM", Parent, "Missing", "New");
            Regedit.RenameRegistry("HKLM", Parent + @"\Missing", "Old", "New");
            Assert.False(KeyExists(Registry.LocalMachine, Parent + @"\New"));
        }

        [Fact]
        public void ValueDataIsComparedAsTextIgnoringCase()
        {
            SetValue(Registry.LocalMachine, Parent, "Number", 1);
            SetValue(Registry.LocalMachine, Parent, "Text", "ABC");

            // The DWORD 1 matches the text "1", and "ABC" matches "abc".
            Assert.True(Regedit.IsRegistryValueExist("HKLM", Parent, "Number", "1"));
            Assert.True(Regedit.IsRegistryValueExist("HKLM", Parent, "Text", "abc"));
        }

        [Fact]
        public void RenameCarriesEveryKindOfValueAndNestedSubkeys()
        {
            // CreateSubKey makes all three levels at once; the values sit at the deepest one, so
            // only a recursive copy that keeps each value's kind passes.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Parent + @"\Old\Child\Grandchild"))
            {
                key.SetValue("DWord", 7, RegistryValueKind.DWord);
                key.SetValue("QWord", 8L, RegistryValueKind.QWord);
                key.SetValue("Multi", new[] { "a", "b" }, RegistryValueKind.MultiString);
                key.SetValue("Binary", new byte[] { 1, 2 }, RegistryValueKind.Binary);
                key.SetValue("Expand", "%HOME%", RegistryValueKind.ExpandString);
            }

            Regedit.RenameRegistry("HKLM", Parent, "Old", "New");

            Assert.False(KeyExists(Registry.LocalMachine, Parent + @"\Old"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Parent + @"\New\Child\Grandchild"))
            {
                Assert.Equal(7, key.GetValue("DWord"));
                Assert.Equal(8L, key.GetValue("QWord"));
                Assert.Equal(new[] { "a", "b" }, key.GetValue("Multi"));
                Assert.Equal(new byte[] { 1, 2 }, key.GetValue("Binary"));
                // DoNotExpandEnvironmentNames reads the raw text, and the kind check proves the
                // value stayed ExpandString.
                Assert.Equal("%HOME%", key.GetValue("Expand", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Expand"));
            }
        }
    }
}
