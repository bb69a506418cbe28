/*
 * Each test gets its own running FoveaApiServer and an empty temporary file. It sends that file
 * with RhinoToFOVEAcmd.PutRequest on the UI thread and checks what landed in the server's upload
 * folder. Dispose stops the server before deleting its folder and the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FoveaServer;
using glTF_BinExporter;
using Microsoft.Win32;
using Xunit;

namespace RhinoToFOVEA.Tests
{
    [Collection(nameof(RhinoUi))]
    public class UploadTests : IDisposable
    {
        private readonly RhinoUi _ui;
        private readonly FoveaApiServer _server = RhinoUi.StartServer();
        private readonly string _file = Path.GetTempFileName();

        public UploadTests(RhinoUi ui)
        {
            _ui = ui;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_server.UploadFolder, true);
            File.Delete(_file);
        }

        private sealed class Recorder : IProgress<long>
        {
            public readonly List<long> Reports = new List<long>();
            public void Report(long value)
            {
                // The lock guards the list in case reports arrive on several threads.
                lock (Reports)
                    Reports.Add(value);
            }
        }

        [Fact]
        public async Task PutRequest_StoresThePackageAndReportsItsBytes()
        {
            byte[] package = new byte[300_000];
            // A fixed seed gives the same 300,000 bytes on every run.
            new Random(7).NextBytes(package);
            File.WriteAllBytes(_file, package);
            var progress = new Recorder();

            string url = await AvailServicesApiUtility.GetPutUrlAsync("GLB_TO_RPC");
            Assert.True(_ui.Run(() => RhinoToFOVEAcmd.PutRequest(url, _file, progress)));

            Assert.Equal(package, File.ReadAllBytes(Directory.GetFiles(_server.UploadFolder).Single()));
            // The final progress report must equal the full 300,000 bytes.
            Assert.Equal(package.Length, progress.Reports.Last());
        }

        [Fact]
        public void PutRequest_ToAUrlThatWasNotIssued_Fails()
        {
            // An upload path the server never issued must return false and store nothing.
            Assert.False(_ui.Run(() => RhinoToFOVEAcmd.PutRequest(_server.ApiUrl + "/upload/unknown", _file)));
            Assert.Empty(Directory.GetFiles(_server.UploadFolder));
        }

        [Fact]
        public async Task GetPutUrlAsync_WithoutTheApiSetting_Throws()
        {
            // Removes the ApiUrl value from HKCU\Software\FOVEA, so the URL request has no API
            // setting and must throw an error naming it.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\FOVEA", true))
                key.DeleteValue("ApiUrl");

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => AvailServicesApiUtility.GetPutUrlAsync("GLB_TO_RPC"));
            Assert.Contains("ApiUrl", error.Message);
        }
    }
}
