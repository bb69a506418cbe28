/*
 * Reads an exported GLB back with glTFLoader and collects readable warnings about its materials.
 * The method returns false only when the file cannot be loaded. Otherwise it returns true with
 * zero or more warnings, even when no geometry is found. It counts triangle primitives that lack a
 * material index. Separately, it counts how many distinct referenced material indices point at a
 * material named like Rhino's default material.
 */
using glTFLoader;
using glTFLoader.Schema;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

public static class GlbValidationUtils
{
    public static bool TryValidateMaterials(string glbPath, out List<string> warnings)
    {
        warnings = new List<string>();
        Gltf gltf;
        try
        {
            gltf = Interface.LoadModel(glbPath);
        }
        catch (Exception ex)
        {
            warnings.Add("The exported GLB could not be read back for validation: " + ex.Message);
            return false;
        }

        var meshes = gltf.Meshes ?? Array.Empty<Mesh>();
        var materials = gltf.Materials ?? Array.Empty<Material>();
        int totalPrims = 0, unassignedPrims = 0;
        // Indices are gathered from every primitive, points and lines included, so the fallback
        // check below also covers non-triangle primitives.
        var materialIndicesUsed = new HashSet<int>();

        foreach (var mesh in meshes)
        {
            if (mesh?.Primitives == null) continue;
            foreach (var prim in mesh.Primitives)
            {
                if (prim == null) continue;
                if (prim.Material != null)
                    materialIndicesUsed.Add((int)prim.Material);

                // Skip points/lines; only count real triangle geometry for the warning.
                bool isTriangle = prim.Mode == MeshPrimitive.ModeEnum.TRIANGLES ||
                                  prim.Mode == MeshPrimitive.ModeEnum.TRIANGLE_STRIP ||
                                  prim.Mode == MeshPrimitive.ModeEnum.TRIANGLE_FAN;
                if (!isTriangle) continue;

                totalPrims++;
                if (prim.Material == null) unassignedPrims++;
            }
        }

        // Returning here skips the fallback-material check when the file holds only points or
        // lines.
        if (totalPrims == 0)
        {
            warnings.Add("The exported GLB contains no mesh geometry.");
            return true;
        }

        if (unassignedPrims > 0)
            warnings.Add($"{unassignedPrims} of {totalPrims} mesh primitives have no material assigned " +
                         "and will get a generic material in FOVEA.");

        // Name of Rhino's built-in fallback material.
        string defaultMaterialName = null;
        // Any exception leaves the name null, which skips the fallback check.
        try { defaultMaterialName = Rhino.DocObjects.Material.DefaultMaterial.RenderMaterial?.Name; } catch { }

        if (!string.IsNullOrEmpty(defaultMaterialName))
        {
            // Counts distinct indices, so several primitives sharing one default material count
            // once. Indices outside the materials array are ignored.
            int fallbackUsed = materialIndicesUsed
                .Where(i => i >= 0 && i < materials.Length)
                .Count(i => string.Equals(materials[i]?.Name, defaultMaterialName, StringComparison.OrdinalIgnoreCase));
            if (fallbackUsed > 0)
                warnings.Add($"{fallbackUsed} material(s) in the GLB fell back to Rhino's default " +
                             $"material (\"{defaultMaterialName}\"). Objects using them have no resolvable " +
                             "material assignment and will not look as intended in FOVEA.");
        }

        return true;
    }
}
