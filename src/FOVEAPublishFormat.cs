/*
 * Defines the publish format identifiers and maps a chosen format to the names written into
 * metadata, where ENSCAPE expands into separate asset and package entries. WriteMetadata relies on
 * Defaults and ToMetadataFormats when building its formats list.
 */
using System.Collections.Generic;

public static class FOVEAPublishFormat
{
    public const string Rpc = "RPC";
    public const string Dae = "DAE";
    public const string Enscape = "ENSCAPE";
    public const string Obj = "OBJ";
    public const string Gltf = "GLTF";
    public const string Fbx = "FBX";
    public const string Vrscene = "VRSCENE";
    public const string Glb = "GLB";
    public const string Datasmith = "DATASMITH";
    public const string Usd = "USD";
    public const string GltfArchive = "GLTF_ARCHIVE";
    public const string Blend = "BLEND";
    public const string Usdz = "USDZ";
    public const string D5A = "D5A";
    public const string EnscapeAsset = "ENSCAPE_ASSET";
    public const string EnscapePackage = "ENSCAPE_PACKAGE";

    /// <summary>
    /// Holds fourteen selectable formats. ENSCAPE_ASSET and ENSCAPE_PACKAGE are not in this list
    /// and appear only through ToMetadataFormats.
    /// </summary>
    public static readonly string[] All =
    {
        Rpc,
        Dae,
        Enscape,
        Obj,
        Gltf,
        Fbx,
        Vrscene,
        Glb,
        Datasmith,
        Usd,
        GltfArchive,
        Blend,
        Usdz,
        D5A
    };

    /// <summary>
    /// WriteMetadata uses these when no formats are passed or when none survive its blank
    /// filtering.
    /// </summary>
    public static readonly string[] Defaults = { Rpc, Glb };

    public static IEnumerable<string> ToMetadataFormats(string format)
    {
        // The match ignores case, so "enscape" also expands to two names. Any other value, null
        // included, is yielded unchanged; for example, "GLB" yields just "GLB".
        if (string.Equals(format, Enscape, System.StringComparison.OrdinalIgnoreCase))
        {
            yield return EnscapeAsset;
            yield return EnscapePackage;
            yield break;
        }

        yield return format;
    }
}
