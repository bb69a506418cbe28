/*
 * Publishes the Rhino document, or only its selection, to FOVEA. It reads settings from
 * FoveaExportDialog and exports a GLB into a new temp folder named by a GUID. It then checks the
 * GLB's materials, can save a .3dm copy, writes metadata and properties JSON, zips them and
 * uploads the zip by HTTP PUT to a URL fetched from a service. A modeless PublishProgressDialog is
 * changed only through Ui.Invoke, while RhinoApp.Wait in Step and WaitWithUiPump keeps Rhino's
 * message loop running. The finally block always closes the dialog and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;

using Export_glTF;
using RhinoToFOVEA.Utility.FOVEA;

namespace glTF_BinExporter
{
    public class RhinoToFOVEAcmd : Rhino.Commands.Command
    {
        public RhinoToFOVEAcmd()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a reference here.
            Instance = this;
        }

        ///<summary>The only instance of the RhinoToFOVEA command.</summary>
        public static RhinoToFOVEAcmd Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "RhinoToFOVEA";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // If this yields a null or blank name, the dialog falls back to "Model"; the name only
            // seeds the dialog and is never used for a path.
            string fileName = Path.GetFileNameWithoutExtension(doc.Name);
            string tempPath = Path.GetTempPath();

            // A fresh GUID gives each run its own folder, so leftovers or parallel runs cannot
            // clash; the same id also names the zip.
            string folderId = Guid.NewGuid().ToString("D");
            string destPath = Path.Combine(tempPath, folderId);

            var exportDialog = new FoveaExportDialog(fileName);
            exportDialog.RestorePosition();
            // Cancelling here returns before the try, which is correct because nothing has been
            // created on disk yet.
            if (exportDialog.ShowModal(RhinoEtoApp.MainWindow) != DialogResult.Ok)
                return Result.Cancel;

            bool includeSourceFile = exportDialog.IncludeSourceFile;
            string propertiesPath = null;
            string metadataPath = null;
            string glbPath = null;
            string zipPath = null;
            string sourceDir = null;
            string sourceRhinoPath = null;
            // Declared before the try so the finally block can close it; it stays null if a
            // failure comes before the dialog is built, hence the null checks below.
            PublishProgressDialog progress = null;

            try
            {
                Directory.CreateDirectory(destPath);

                propertiesPath = Path.Combine(destPath, "properties.json");
                metadataPath = Path.Combine(destPath, "metadata.json");
                glbPath = Path.Combine(destPath, "model.glb");
                zipPath = Path.Combine(destPath, folderId + ".zip");

                if (includeSourceFile)
                {
                    sourceDir = Path.Combine(destPath, "source");
                    Directory.CreateDirectory(sourceDir);
                    sourceRhinoPath = Path.Combine(sourceDir, "model.3dm");
                }

                // Starts from the user's saved glTF options and forces two settings for every
                // publish; the export uses this options object only.
                FileGltfWriteOptions options = Export_glTFPlugin.GetSavedOptions();
                options.CullBackfaces = false;
                options.ExportMaterials = true;

                // With the selection-only option this is a list snapshot of the selected objects;
                // otherwise it is the whole object table.
                var objects = GetObjectsToExport(doc, exportDialog.SelectedOnly);

                // Show the progress dialog on the UI thread; it is kept in step for the rest
                // of the operation through the same helper.
                Ui.Invoke(() =>
                {
                    progress = new PublishProgressDialog("Publishing to FOVEA", "Preparing…");
                    progress.Owner = RhinoEtoApp.MainWindow;
                    progress.SetIndeterminate(true);
                    progress.Show();
                });

                Ui.Invoke(() => progress?.SetMessage("Exporting GLB…"));

                // A failed export or a missing output file ends the run; the finally block still
                // closes the dialog and removes the folder.
                if (!Export_glTFPlugin.DoExport(glbPath, options, true, doc, objects, doc.RenderSettings.LinearWorkflow)
                    || !File.Exists(glbPath))
                    return Result.Failure;

                RhinoApp.WriteLine("Write FOVEA export file to");
                RhinoApp.WriteLine(glbPath);

                Ui.Invoke(() => progress?.SetMessage("Validating materials…"));

                // The issues are logged whether or not validation passes; a false result aborts,
                // while mere warnings can still be published.
                bool materialsOk = GlbValidationUtils.TryValidateMaterials(glbPath, out List<string> materialIssues);
                foreach (string issue in materialIssues)
                    RhinoApp.WriteLine("FOVEA publish warning: " + issue);

                if (!materialsOk)
                {
                    RhinoApp.WriteLine("Publish aborted: the exported GLB is not valid.");
                    return Result.Failure;
                }

                // Only an interactive run asks the user; a scripted run goes on and leaves the
                // warnings only in the command history.
                if (materialIssues.Count > 0 && mode == RunMode.Interactive)
                {
                    Ui.Invoke(() =>
                    {
                        // Hide the progress dialog so it does not obscure the material prompt;
                        // it is shown again if the user decides to go on.
                        if (progress != null)
                            progress.Visible = false;
                    });

                    var answer = MessageBox.Show(
                        RhinoEtoApp.MainWindow,
                        "Material check found possible problems:\n\n- " + string.Join("\n- ", materialIssues) + "\n\nPublish to FOVEA anyway?",
                        "Publish to FOVEA",
                        MessageBoxButtons.YesNo,
                        MessageBoxType.Warning);

                    if (answer != DialogResult.Yes)
                    {
                        RhinoApp.WriteLine("Publish cancelled after material validation.");
                        return Result.Cancel;
                    }

                    Ui.Invoke(() =>
                    {
                        if (progress != null)
                            progress.Visible = true;
                    });
                }

                if (includeSourceFile)
                {
                    Ui.Invoke(() => progress?.SetMessage("Saving Rhino source file…"));

                    if (!WriteSourceFile(doc, sourceRhinoPath, exportDialog.SelectedOnly))
                        return Result.Failure;

                    RhinoApp.WriteLine("Write FOVEA source file to");
                    RhinoApp.WriteLine(sourceRhinoPath);
                }
                else
                {
                    RhinoApp.WriteLine("Skipping FOVEA source file (not included).");
                }

                // The bar runs from 0 to 60 in four steps: 10 for metadata, 10 for properties, 20
                // for the package and 20 for the upload.
                int progressValue = 0;
                Ui.Invoke(() =>
                {
                    progress.SetIndeterminate(false);
                    progress.SetRange(0, 60, 0);
                    progress.SetMessage("Writing metadata…");
                });

                Utils.WriteMetadata(
                    metadataPath,
                    exportDialog.Category,
                    exportDialog.AssetName,
                    exportDialog.Category,
                    exportDialog.PublishFormats);
                progressValue += 10;
                Step(progress, progressValue);

                Ui.Invoke(() => progress.SetMessage("Writing properties…"));
                Utils.WriteProperties(propertiesPath, exportDialog.ProxyMeshType, exportDialog.ExportWithOrigin);
                progressValue += 10;
                Step(progress, progressValue);

                Ui.Invoke(() => progress.SetMessage("Creating package…"));

                // The source folder joins the zip only when it was created above, so its path is
                // known to exist.
                string[] zipInputs = includeSourceFile
                    ? new[] { glbPath, propertiesPath, metadataPath, sourceDir }
                    : new[] { glbPath, propertiesPath, metadataPath };

                ZipUtils.CreateZipFromPaths(zipPath, zipInputs);
                // The file's existence is the only success check on zipping.
                if (!File.Exists(zipPath))
                    return Result.Failure;

                progressValue += 20;
                Step(progress, progressValue);

                Ui.Invoke(() => progress.SetMessage("Requesting upload URL…"));

                // Blocks until the service returns the presigned URL, pumping messages meanwhile;
                // a fault is rethrown and lands in the catch below.
                string url = WaitWithUiPump(RhinoToFOVEA.AvailServicesApiUtility.GetPutUrlAsync(FOVEAConvertorType.GLB_TO_RPC.ToString()));
                // Drive the bar from the actual upload progress, reported from the HTTP task.
                long zipSize = new FileInfo(zipPath).Length;
                // Here this is 40, so the upload moves the bar from 40 to 60.
                int uploadBase = progressValue;
                // Remembers the last whole percent shown, so many byte reports within one percent
                // cause only one UI update.
                int lastPercent = -1;
                Ui.Invoke(() => progress.SetMessage("Uploading package…"));
                var uploadProgress = new ActionProgress<long>(sent =>
                {
                    // An empty zip would divide by zero, so reports are ignored.
                    if (zipSize <= 0)
                        return;
                    // Computed in long to avoid overflow; for example 2,500,000 bytes sent of
                    // 10,000,000 gives 25 percent and a bar value of 40 + 5 = 45.
                    int percent = (int)Math.Min(100, sent * 100 / zipSize);
                    if (percent == lastPercent)
                        return;
                    lastPercent = percent;
                    // ActionProgress runs this on the thread that reports, not the UI thread, so
                    // the dialog update must be marshalled.
                    Ui.Invoke(() =>
                    {
                        progress?.SetMessage($"Uploading package… {percent}%");
                        progress?.SetValue(uploadBase + (int)(20L * percent / 100));
                    });
                });
                if (!PutRequest(url, zipPath, uploadProgress))
                    return Result.Failure;
                // Sets the bar to its end value of 60 whatever the last reported percent was.
                progressValue += 20;
                Step(progress, progressValue, "Finishing…");

                RhinoApp.WriteLine("Publishing finished.");
                return Result.Success;
            }
            catch (Exception ex)
            {
                // Adds the inner exception's message when there is one, since the outer message
                // alone can be vague.
                RhinoApp.WriteLine(ex.InnerException == null
                    ? "Publish failed: " + ex.Message
                    : "Publish failed: " + ex.Message + " (" + ex.InnerException.Message + ")");
                return Result.Failure;
            }
            finally
            {
                // Marshal the dialog disposal onto the UI thread (and tolerate the user
                // having clicked its close box mid-run).
                Ui.Invoke(() =>
                {
                    try { progress?.Close(); } catch { /* already closed or hidden */ }
                    try { progress?.Dispose(); } catch { /* ignore dispose errors */ }
                });
                try
                {
                    // Deletes the whole run folder recursively, so the GLB, JSON files, source
                    // copy and zip go in one call; a failure here only logs a warning.
                    if (!string.IsNullOrEmpty(destPath) && Directory.Exists(destPath))
                        Directory.Delete(destPath, true);
                }
                catch (Exception cleanupEx)
                {
                    RhinoApp.WriteLine("Cleanup warning: " + cleanupEx.Message);
                }
            }
        }

        /// <summary>
        /// Sends a value and an optional message to the dialog, then pumps messages once so it can
        /// repaint. Returns false without doing anything when there is no dialog.
        /// </summary>
        bool Step(PublishProgressDialog d, int value, string message = null)
        {
            if (d == null)
                return false;

            Ui.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(message))
                    d.SetMessage(message);
                d.SetValue(value);
            });

            // RhinoApp.Wait() processes Windows messages, letting the modeless dialog
            // repaint while the main thread does its long-running work.
            RhinoApp.Wait();
            return true;
        }

        /// <summary>
        /// Saves a .3dm copy with no prompts and render meshes included; UpdateDocumentPath is
        /// false, so the open document keeps its own file path. The options object is disposed on
        /// exit.
        /// </summary>
        static bool WriteSourceFile(RhinoDoc doc, string path, bool selectedObjectsOnly)
        {
            using (var writeOptions = new FileWriteOptions
            {
                WriteSelectedObjectsOnly = selectedObjectsOnly,
                SuppressDialogBoxes = true,
                SuppressAllInput = true,
                IncludeRenderMeshes = true,
                UpdateDocumentPath = false
            })
            {
                // Both the write result and the file's presence must hold for success.
                if (!doc.WriteFile(path, writeOptions) || !File.Exists(path))
                {
                    RhinoApp.WriteLine("Failed to write the Rhino source file.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The flags include lights and grips in the selection, and ToList takes a fixed snapshot
        /// before export starts.
        /// </summary>
        IEnumerable<RhinoObject> GetObjectsToExport(RhinoDoc doc, bool selectedObjectsOnly)
        {
            if (selectedObjectsOnly)
                return doc.Objects.GetSelectedObjects(true, true).ToList();

            return doc.Objects;
        }

        /// <summary>PUT of <paramref name="filePath"/> to a presigned <paramref name="url"/>. Blocking.</summary>
        public static bool PutRequest(string url, string filePath)
            => PutRequest(url, filePath, null);

        /// <summary>
        /// Presigned PUT with optional byte-level upload progress reported via
        /// <paramref name="progress"/> as the request body is transmitted (so the caller can
        /// drive a progress indicator across the package upload).
        /// </summary>
        public static bool PutRequest(string url, string filePath, IProgress<long> progress)
        {
            // While waiting for the upload, keep processing messages so the progress
            // dialog can repaint as upload progress is reported.
            return WaitWithUiPump(RhinoToFOVEA.AvailServicesApiUtility.PutRequestAsync(url, filePath, progress));
        }

        /// <summary>
        /// Polls the task every 50 ms and processes Windows messages between polls, so the modeless
        /// dialog stays responsive on this thread. GetResult returns the value or rethrows the
        /// task's own exception rather than an AggregateException.
        /// </summary>
        private static T WaitWithUiPump<T>(Task<T> task)
        {
            while (!task.IsCompleted)
            {
                RhinoApp.Wait();
                ((IAsyncResult)task).AsyncWaitHandle.WaitOne(50);
            }
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Bottom centre (XY centre, lowest Z) of the union bounding box of
        /// <paramref name="objects"/>.
        /// </summary>
        public static bool TryComputeCommonBottomCenterBBoxXY(IEnumerable<RhinoObject> objects, out Point3d origin)
        {
            origin = Point3d.Unset;

            if (objects == null)
            {
                return false;
            }

            // Null, deleted or geometry-less objects are dropped first; an empty result yields
            // false with the origin left as Point3d.Unset.
            var list = objects.Where(o => o != null && !o.IsDeleted && o.Geometry != null).ToList();
            if (list.Count == 0)
            {
                return false;
            }

            bool any = false;
            BoundingBox bbox = BoundingBox.Empty;
            // Boxes that are not valid are skipped; the first valid one replaces the empty start
            // value instead of being unioned with it.
            for (int i = 0; i < list.Count; i++)
            {
                BoundingBox b = list[i].Geometry.GetBoundingBox(true);
                if (!b.IsValid)
                {
                    continue;
                }
                bbox = any ? BoundingBox.Union(bbox, b) : b;
                any = true;
            }

            if (!any || !bbox.IsValid)
            {
                return false;
            }

            // For example a union box from (0, 0, 2) to (4, 6, 5) gives the origin (2, 3, 2).
            double floorZ = bbox.Min.Z;
            double midX = 0.5 * (bbox.Min.X + bbox.Max.X);
            double midY = 0.5 * (bbox.Min.Y + bbox.Max.Y);
            origin = new Point3d(midX, midY, floorZ);
            return true;
        }

        // Invokes the action directly on each report, without a synchronization context.
        private sealed class ActionProgress<T> : IProgress<T>
        {
            private readonly Action<T> _action;
            public ActionProgress(Action<T> action) { _action = action; }
            /// <summary>
            /// Calls the action synchronously on the reporting thread, unlike Progress&lt;T&gt;,
            /// which posts to a captured context.
            /// </summary>
            public void Report(T value) => _action(value);
        }
    }
}
