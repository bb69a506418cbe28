/*
 * Writes a plain string, an expandable string and a DWORD under a test key in HKCU, and sets the
 * environment variable the expandable one refers to. The tests then check what RegUtil reads back,
 * and Dispose removes the key.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace RhinoToFOVEA.Tests
{
    public class RegUtilTests : IDisposable
    {
        private const string SubKey = @"Software\RhinoToFOVEA.Tests";

        public RegUtilTests()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                key.SetValue("Plain", "/opt/fovea");
                key.SetValue("Expand", "%FOVEA_TEST_HOME%/models", RegistryValueKind.ExpandString);
                key.SetValue("Number", 7, RegistryValueKind.DWord);
            }
            Environment.SetEnvironmentVariable("FOVEA_TEST_HOME", "/home/fovea");
        }

        /// <summary>
        /// Passing false keeps the delete from throwing if the key is already gone.
        /// </summary>
        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);

        [Fact]
        public void ReadsStringsAndExpandsOnlyWhenAsked()
        {
            Assert.Equal("/opt/fovea", RegUtil.GetRegistryPathValueAnyView(SubKey, "Plain"));
            Assert.Equal("/home/fovea/models", RegUtil.GetRegistryPathValue(SubKey, "Expand"));
            Assert.Equal("%FOVEA_TEST_HOME%/models", RegUtil.GetRegistryPathValue(SubKey, "Expand", expandEnvVars: false));
        }

        [Fact]
        public void OtherKindsAndMissingKeysReadAsAbsent()
        {
            // A DWORD value and a missing key both read as an empty string, not null.
            Assert.Equal("", RegUtil.GetRegistryPathValue(SubKey, "Number"));
            Assert.Equal("", RegUtil.GetRegistryPathValueAnyView(SubKey + @"\Missing", "Plain"));
        }
    }
}
