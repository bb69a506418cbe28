// Stand-in for Rhino (RhinoCommon), which is on no registry: file options, render materials and
// settings, and Rhino's Eto UI helpers.
using System;
using System.Drawing;
using Eto.Forms;

namespace Rhino.FileIO
{
    public class FileWriteOptions : IDisposable
    {
        public bool WriteSelectedObjectsOnly { get; set; }
        public bool SuppressDialogBoxes { get; set; }
        public bool SuppressAllInput { get; set; }
        public bool IncludeRenderMeshes { get; set; }
        public bool UpdateDocumentPath { get; set; }

        public void Dispose()
        {
        }
    }

    public class FileGltfWriteOptions
    {
        public bool MapZToY { get; set; }
        public bool ExportMaterials { get; set; }
        public bool CullBackfaces { get; set; }
    }
}

namespace Rhino.Render
{
    public class RenderMaterial
    {
        public string Name { get; set; }
        public Color DiffuseColor { get; set; }
    }

    public class RenderSettings
    {
        public LinearWorkflow LinearWorkflow { get; } = new LinearWorkflow();
    }

    /// <summary>Rhino's gamma settings for rendering; this stand-in holds none.</summary>
    public class LinearWorkflow
    {
    }
}

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        /// <summary>The host's main form; null when it has none.</summary>
        public static Window MainWindow => Application.Instance?.MainForm;
    }

    public static class EtoExtensions
    {
        /// <summary>Nothing is saved between runs here, so the window stays where it is.</summary>
        public static void RestorePosition(this Window window)
        {
        }
    }
}
