/*
 * Eto UI for the FOVEA publish command: a modal dialog for asset name, proxy mesh type, category,
 * publish formats and export options, a helper that runs actions on Rhino's UI thread, and a small
 * modeless progress window. The dialog's properties are read after ShowModal returns Ok, which the
 * Publish button only allows when at least one format is checked. The progress window switches
 * between indeterminate and ranged modes and clamps the values it is given; callers reach it
 * through Ui.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;

namespace glTF_BinExporter
{
    /// <summary>
    /// FOVEA-native export/publish dialog: asset name, options, and the publish format checklist
    /// (publishing formats is the implicit action, so the right command button is "Publish" rather
    /// than a generic "OK").
    /// </summary>
    internal class FoveaExportDialog : Dialog<DialogResult>
    {
        private readonly TextBox _nameInput;
        private readonly CheckBox _selectedOnly;
        private readonly CheckBox _exportWithOrigin;
        private readonly CheckBox _includeSourceFile;
        private readonly DropDown _proxyType;
        private readonly DropDown _categoryType;
        /// <summary>
        /// Keyed case-insensitively and filled by MakeFormatCheck while the format rows are built,
        /// so every name in FOVEAPublishFormat.All has an entry that PublishFormats can index.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _formatChecks;
        private readonly Button _publishButton;
        private readonly Button _cancelButton;
        private readonly List<string> _proxyTypes;
        private readonly List<string> _categories;

        /// <summary>
        /// A null text counts as empty, and surrounding spaces are trimmed.
        /// </summary>
        public string AssetName => (_nameInput.Text ?? string.Empty).Trim();
        /// <summary>
        /// Checked is nullable, so an undetermined state counts as unchecked.
        /// </summary>
        public bool SelectedOnly => _selectedOnly.Checked == true;
        public bool ExportWithOrigin => _exportWithOrigin.Checked == true;
        public bool IncludeSourceFile => _includeSourceFile.Checked == true;
        /// <summary>
        /// With no selection the index is -1, ElementAtOrDefault returns null and the simplified
        /// mesh type is used.
        /// </summary>
        public string ProxyMeshType => _proxyTypes.ElementAtOrDefault(_proxyType.SelectedIndex) ?? FOVEAProxyMeshType.SimplifiedMesh;
        public string Category => _categories.ElementAtOrDefault(_categoryType.SelectedIndex) ?? "Other";

        /// <summary>
        /// The list follows the order of FOVEAPublishFormat.All, not the order in which boxes were
        /// ticked.
        /// </summary>
        public IReadOnlyList<string> PublishFormats =>
            FOVEAPublishFormat.All.Where(f => _formatChecks[f].Checked == true).ToList();

        public FoveaExportDialog(string name)
        {
            // This placeholder is replaced further down by the name passed in, or "Model" when
            // that is blank.
            _nameInput = new TextBox { Text = "model" };
            _selectedOnly = new CheckBox { Text = "Selection only" };
            _exportWithOrigin = new CheckBox { Text = "Export with origin" };
            _includeSourceFile = new CheckBox { Text = "Include source file", Checked = true };
            _proxyType = new DropDown();
            _categoryType = new DropDown();
            _formatChecks = new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
            _publishButton = new Button { Text = "Publish" };
            _cancelButton = new Button { Text = "Cancel" };

            _proxyTypes = new List<string>
            {
                FOVEAProxyMeshType.SimplifiedMesh,
                FOVEAProxyMeshType.SimplifiedMeshLowPoly,
                FOVEAProxyMeshType.Billboard,
                FOVEAProxyMeshType.BoundingBox
            };

            _categories = new List<string>
            {
                "Testing", "Materials", "Geometry", "Lights", "Units", "Axis", "Scale",
                "People", "Transportation", "Car", "Van", "Truck", "Plane", "Motorcycle", "Bus", "Bicycle", "Boat",
                "Furniture", "Table", "Chair", "Stool", "Sofa", "Couch", "Bench", "Bookcase", "Bed", "Dresser", "Desk", "Cabinet",
                "Other",
                "Vegetation", "Tree", "Plant", "Flower", "Shrub", "Grass"
            };

            Title = "FOVEA Export";
            Resizable = false;
            MinimumSize = new Size(420, 0);

            _publishButton.Click += (_, __) =>
            {
                // Keeps the dialog open with a warning, so an Ok result always carries at least
                // one format.
                if (PublishFormats.Count == 0)
                {
                    MessageBox.Show(this, "Select at least one publish format.", "FOVEA Export", MessageBoxButtons.OK, MessageBoxType.Warning);
                    return;
                }
                Close(DialogResult.Ok);
            };
            _cancelButton.Click += (_, __) => Close(DialogResult.Cancel);
            // Enter triggers Publish, with its format check, and Escape cancels.
            DefaultButton = _publishButton;
            AbortButton = _cancelButton;

            _nameInput.Text = string.IsNullOrWhiteSpace(name) ? "Model" : name;
            _proxyType.DataStore = _proxyTypes;
            _proxyType.SelectedIndex = 0;
            _categoryType.DataStore = _categories;
            // Starts on the "Other" entry, which is index 29 in the list above.
            _categoryType.SelectedIndex = _categories.IndexOf("Other");

            Shown += (_, __) => _nameInput.Focus();

            var metadataTable = new TableLayout
            {
                Spacing = new Size(8, 8),
                Rows =
                {
                    new TableRow(new TableCell(new Label { Text = "Name:", VerticalAlignment = VerticalAlignment.Top }, false), new TableCell(_nameInput, true)),
                    new TableRow(new TableCell(new Label { Text = "Proxy mesh:", VerticalAlignment = VerticalAlignment.Top }, false), new TableCell(_proxyType, true)),
                    new TableRow(new TableCell(new Label { Text = "Category:", VerticalAlignment = VerticalAlignment.Top }, false), new TableCell(_categoryType, true))
                }
            };

            var formatsTable = new TableLayout { Spacing = new Size(24, 4) };
            // Places two check boxes per row; with an odd count the last row has an empty second
            // cell, so 5 formats give rows (0, 1), (2, 3) and (4, none).
            for (int i = 0; i < FOVEAPublishFormat.All.Length; i += 2)
            {
                formatsTable.Rows.Add(new TableRow(
                    new TableCell(MakeFormatCheck(FOVEAPublishFormat.All[i]), true),
                    new TableCell(i + 1 < FOVEAPublishFormat.All.Length ? MakeFormatCheck(FOVEAPublishFormat.All[i + 1]) : null, true)));
            }

            var formatsGroup = new GroupBox
            {
                Text = "Publish formats",
                Padding = new Padding(10, 6, 10, 10),
                Content = formatsTable
            };

            var optionsGroup = new GroupBox
            {
                Text = "Options",
                Padding = new Padding(10, 6, 10, 10),
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Spacing = 4,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Items = { _selectedOnly, _exportWithOrigin, _includeSourceFile }
                }
            };

            var buttonRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Items = { _cancelButton, _publishButton }
            };

            Content = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Padding = 12,
                Spacing = 10,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { metadataTable, formatsGroup, optionsGroup, buttonRow }
            };
        }

        private CheckBox MakeFormatCheck(string format)
        {
            var check = new CheckBox
            {
                Text = format,
                Checked = FOVEAPublishFormat.Defaults.Contains(format, StringComparer.OrdinalIgnoreCase)
            };
            _formatChecks[format] = check;
            return check;
        }
    }

    /// <summary>Runs an action on Rhino's UI thread (modeless Eto windows must be shown there).</summary>
    internal static class Ui
    {
        public static void Invoke(Action a) => RhinoApp.InvokeOnUiThread(a);
    }

    /// <summary>
    /// Thin non-modal progress indicator with a title, a status message and a progress bar.
    /// </summary>
    public sealed class PublishProgressDialog : Form
    {
        private readonly Label _title;
        private readonly Label _message;
        private readonly ProgressBar _bar;

        public PublishProgressDialog(string title = "Processing…", string message = "Please wait…")
        {
            Title = title;
            Resizable = false;
            ShowInTaskbar = false;
            // Topmost keeps the progress window above Rhino while the command thread is busy.
            Topmost = true;
            MinimumSize = new Size(420, 120);
            Padding = 12;

            _title = new Label { Text = title, Font = SystemFonts.Bold(12), TextAlignment = TextAlignment.Center };
            _message = new Label { Text = message, Wrap = WrapMode.Word, TextAlignment = TextAlignment.Center };
            _bar = new ProgressBar { MinValue = 0, MaxValue = 100, Value = 0 };

            Content = new TableLayout
            {
                Spacing = new Size(0, 8),
                Rows = { _title, _message, _bar }
            };
        }

        public void SetIndeterminate(bool on) => _bar.Indeterminate = on;

        public void SetRange(int min, int max, int value = 0)
        {
            _bar.Indeterminate = false;
            _bar.MinValue = min;
            // Keeps the maximum above the minimum, so SetRange(0, 0) gives a range of 0 to 1.
            _bar.MaxValue = Math.Max(min + 1, max);
            _bar.Value = value;
        }

        public void SetValue(int value)
        {
            // Ignored while indeterminate; otherwise clamped to the range, so SetValue(75) on a 0
            // to 60 bar shows 60.
            if (!_bar.Indeterminate)
                _bar.Value = Math.Min(Math.Max(value, _bar.MinValue), _bar.MaxValue);
        }

        public void SetMessage(string message) => _message.Text = message;
    }
}
