using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;          // Install via NuGet: Newtonsoft.Json
using Newtonsoft.Json.Linq;

public static class Utils
{
    /// <summary>
    /// Writes a FOVEA .meta JSON file with the given names.
    /// </summary>
    /// <param name="metaPath">Full path where the .meta file will be created.</param>
    /// <param name="categoryName">The categoryName value.</param>
    /// <param name="contentName">The contentName value.</param>
    /// <param name="description">The description value.</param>
    public static void WriteMetadata(
        string metaPath,
        string categoryName,
        string contentName,
        string description,
        IEnumerable<string> formats = null)
    {
        if (string.IsNullOrWhiteSpace(metaPath))
            throw new ArgumentException("metaPath is required.", nameof(metaPath));

        string dir = Path.GetDirectoryName(metaPath);
        // A bare file name has no directory part, and CreateDirectory would throw on an empty
        // path.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        var obj = new JObject
        {
            ["categoryName"] = categoryName,
            ["contentName"] = contentName,
            ["description"] = description
        };

        // Blank entries are dropped and the rest trimmed, ENSCAPE is expanded into two metadata
        // names, then duplicates are removed ignoring case, keeping the first spelling. Example:
        // [" glb", "GLB", "Enscape"] gives ["glb", "ENSCAPE_ASSET", "ENSCAPE_PACKAGE"].
        var exportedFormats = (formats ?? FOVEAPublishFormat.Defaults)
            .Where(f => !string.IsNullOrWhiteSpace(f))
            .Select(f => f.Trim())
            .SelectMany(FOVEAPublishFormat.ToMetadataFormats)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An empty or all-blank list does not trigger the ?? above, so this guarantees the formats
        // array is never empty.
        if (exportedFormats.Count == 0)
            exportedFormats.AddRange(FOVEAPublishFormat.Defaults);

        obj["formats"] = new JArray(exportedFormats.Cast<object>().ToArray());

        // Pretty-print for readability
        string json = obj.ToString(Newtonsoft.Json.Formatting.Indented);

        // Write as UTF-8 without BOM
        File.WriteAllText(metaPath, json, new System.Text.UTF8Encoding(false));
    }

    /// <summary>
    /// Writes a FOVEA .prop JSON file with the given names.
    /// </summary>
    /// <param name="propsPath">Full path where the .prop file will be created.</param>
    /// <param name="proxyType">The proxyMesh value.</param>
    public static void WriteProperties(
        string propsPath,
        string proxyType,
        bool useOrigin = false)
    {
        if (string.IsNullOrWhiteSpace(propsPath))
            throw new ArgumentException("metaPath is required.", nameof(propsPath));

        string dir = Path.GetDirectoryName(propsPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        var obj = new JObject();

        // Exact, case-sensitive match. The low-poly option still writes "Simplified Mesh" as
        // proxyMesh and signals the variant only through useLowPoly.
        if (proxyType == FOVEAProxyMeshType.SimplifiedMesh)
        {
            obj["proxyMesh"] = proxyType;
            obj["decimateAmount"] = 0.5;
        }
        else if (proxyType == FOVEAProxyMeshType.SimplifiedMeshLowPoly)
        {
            obj["proxyMesh"] = FOVEAProxyMeshType.SimplifiedMesh;
            obj["decimateAmount"] = 0.5;
            obj["useLowPoly"] = true;
        }
        else
        {
            // Any other value, including unknown ones, is written unchanged with no
            // decimateAmount.
            obj["proxyMesh"] = proxyType;
        }

        // These keys are left out entirely rather than written as false when useOrigin is off.
        if (useOrigin)
        {
            obj["Exporter"] = "Rhino";
            obj["saveProjectOrigin"] = true;
        }

        // Pretty-print for readability
        string json = obj.ToString(Newtonsoft.Json.Formatting.Indented);

        // Write as UTF-8 without BOM
        File.WriteAllText(propsPath, json, new System.Text.UTF8Encoding(false));
    }
}
