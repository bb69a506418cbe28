/*
 * Runs the -RhinoToFOVEA command by script on the shared Eto UI thread against a local
 * FoveaApiServer, and clicks the export dialog's default button once it appears. It then opens the
 * single uploaded zip to check its entries and JSON contents. Console output is captured to serve
 * as the failure message and to yield the temporary GLB path, whose folder must be gone
 * afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Eto.Forms;
using Export_glTF;
using FoveaServer;
using glTF_BinExporter;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Xunit;

namespace RhinoToFOVEA.Tests
{
    /// <summary>The publish job end to end, through the command as the host joins it.</summary>
    [Collection(nameof(RhinoUi))]
    public class PublishTests
    {
        private readonly RhinoUi _ui;

        public PublishTests(RhinoUi ui)
        {
            _ui = ui;
        }

        /// <summary>Presses Publish once the export dialog shows.</summary>
        private static void PressPublish()
        {
            // If the dialog is not up yet, the method queues itself again on the UI loop, so it
            // keeps retrying between other UI work until a visible dialog exists.
            Dialog dialog = Application.Instance.Windows.OfType<Dialog>().FirstOrDefault(d => d.Visible);
            if (dialog == null)
                Application.Instance.AsyncInvoke(PressPublish);
            else
                dialog.DefaultButton.PerformClick();
        }

        [Fact]
        public void ScriptedPublish_UploadsThePackageAndCleansUp()
        {
            RhinoDoc doc = RhinoDoc.Create(null);
            // The content name is expected to be this name without its extension.
            doc.Name = "Chair.3dm";
            Mesh seat = Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 4), new Point3d(4, 4, 5)), 1, 1, 1);
            doc.Objects.FindId(doc.Objects.AddMesh(seat)).RenderMaterial = new RenderMaterial { Name = "Oak" };
            doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 4)), 1, 1, 1));
            // Both are constructed only for their side effects; the instances are not kept.
            new Export_glTFPlugin();
            new RhinoToFOVEAcmd();

            var history = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(history);
            bool succeeded;
            using (FoveaApiServer server = RhinoUi.StartServer())
            {
                try
                {
                    succeeded = _ui.Run(() =>
                    {
                        // Queued before RunScript starts, so it runs on the same UI loop while the
                        // command is running.
                        Application.Instance.AsyncInvoke(PressPublish);
                        return RhinoApp.RunScript("-RhinoToFOVEA", false);
                    });
                }
                finally
                {
                    // Restored in finally so a failing run does not leave later output captured.
                    Console.SetOut(console);
                }

                Assert.True(succeeded, history.ToString());
                // Single also asserts that exactly one package was uploaded.
                string zip = Directory.GetFiles(server.UploadFolder).Single();
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    Assert.Equal(new[] { "metadata.json", "model.glb", "properties.json", "source/model.3dm" },
                        archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                    JObject metadata = JObject.Parse(new StreamReader(archive.GetEntry("metadata.json").Open()).ReadToEnd());
                    Assert.Equal("Chair", (string)metadata["contentName"]);
                    Assert.Equal("Other", (string)metadata["categoryName"]);
                    Assert.Equal(new[] { "RPC", "GLB" }, metadata["formats"].Values<string>());
                    JObject properties = JObject.Parse(new StreamReader(archive.GetEntry("properties.json").Open()).ReadToEnd());
                    Assert.Equal("Simplified Mesh", (string)properties["proxyMesh"]);
                }
                Directory.Delete(server.UploadFolder, true);
            }

            string[] lines = history.ToString().Split('\n').Select(l => l.Trim()).ToArray();
            string glbPath = lines[Array.IndexOf(lines, "Write FOVEA export file to") + 1];
            Assert.False(Directory.Exists(Path.GetDirectoryName(glbPath)));
        }
    }
}
