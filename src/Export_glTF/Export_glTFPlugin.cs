using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Render;

namespace Export_glTF
{
    /// <summary>
    /// The plug-in class that Rhino loads with this assembly. It also writes the glTF file that the
    /// FOVEA command publishes.
    /// </summary>
    public class Export_glTFPlugin : PlugIn
    {
        private const int FloatComponent = 5126;
        private const int UnsignedIntComponent = 5125;
        private const int ArrayBufferTarget = 34962;
        private const int ElementArrayBufferTarget = 34963;

        /// <summary>
        /// The exporter's saved options. Nothing in this project saves any, so these are its
        /// defaults.
        /// </summary>
        public static FileGltfWriteOptions GetSavedOptions() => new FileGltfWriteOptions
        {
            MapZToY = true,
            ExportMaterials = true,
            CullBackfaces = true
        };

        /// <summary>
        /// Writes the mesh objects among <paramref name="rhinoObjects"/> to
        /// <paramref name="fileName"/>, a node and a mesh each: a GLB when
        /// <paramref name="binary"/>, else a .gltf with its buffer embedded as a data URI. Returns
        /// true once the file is written. <paramref name="workflow"/> is taken as Rhino passes it;
        /// colours are written as they are.
        /// </summary>
        public static bool DoExport(string fileName, FileGltfWriteOptions options, bool binary, RhinoDoc doc,
            IEnumerable<RhinoObject> rhinoObjects, LinearWorkflow workflow)
        {
            var buffer = new MemoryStream();
            var nodes = new JArray();
            var meshes = new JArray();
            var accessors = new JArray();
            var bufferViews = new JArray();
            var materials = new JArray();
            var materialIndices = new Dictionary<RenderMaterial, int>();

            foreach (RhinoObject rhinoObject in rhinoObjects)
            {
                if (!Constants.ValidObjectTypes.Contains(rhinoObject.ObjectType) || !(rhinoObject.Geometry is Mesh mesh)
                    || mesh.Faces.Count == 0)
                    continue;

                List<Point3d> points = mesh.Vertices.Select(v => options.MapZToY ? Constants.ZtoYUp * v : v).ToList();
                float[] positions = points.SelectMany(p => new[] { (float)p.X, (float)p.Y, (float)p.Z }).ToArray();
                // A quad is split along its A-C diagonal into two triangles.
                uint[] indices = mesh.Faces
                    .SelectMany(f => f.IsQuad ? new[] { f.A, f.B, f.C, f.A, f.C, f.D } : new[] { f.A, f.B, f.C })
                    .Select(i => (uint)i)
                    .ToArray();

                var positionAccessor = new JObject
                {
                    ["componentType"] = FloatComponent,
                    ["count"] = points.Count,
                    ["type"] = "VEC3",
                    ["min"] = new JArray(points.Min(p => (float)p.X), points.Min(p => (float)p.Y), points.Min(p => (float)p.Z)),
                    ["max"] = new JArray(points.Max(p => (float)p.X), points.Max(p => (float)p.Y), points.Max(p => (float)p.Z))
                };
                var indexAccessor = new JObject
                {
                    ["componentType"] = UnsignedIntComponent,
                    ["count"] = indices.Length,
                    ["type"] = "SCALAR"
                };

                var primitive = new JObject
                {
                    ["attributes"] = new JObject
                    {
                        [Constants.PositionAttributeTag] = AddAccessor(buffer, bufferViews, accessors, positions, positionAccessor, ArrayBufferTarget)
                    },
                    ["indices"] = AddAccessor(buffer, bufferViews, accessors, indices, indexAccessor, ElementArrayBufferTarget)
                };

                if (options.ExportMaterials)
                {
                    // An object without a render material of its own renders with Rhino's default.
                    RenderMaterial material = rhinoObject.RenderMaterial ?? Material.DefaultMaterial.RenderMaterial;
                    if (!materialIndices.TryGetValue(material, out int materialIndex))
                    {
                        materialIndex = materials.Count;
                        materialIndices[material] = materialIndex;
                        Color c = material.DiffuseColor;
                        materials.Add(new JObject
                        {
                            ["name"] = material.Name,
                            ["pbrMetallicRoughness"] = new JObject
                            {
                                ["baseColorFactor"] = new JArray(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0)
                            },
                            ["doubleSided"] = !options.CullBackfaces
                        });
                    }
                    primitive["material"] = materialIndex;
                }

                nodes.Add(new JObject { ["mesh"] = meshes.Count });
                meshes.Add(new JObject { ["primitives"] = new JArray(primitive) });
            }

            byte[] bin = buffer.ToArray();
            var gltf = new JObject
            {
                ["asset"] = new JObject { ["version"] = "2.0", ["generator"] = "RhinoToFOVEA" },
                ["scene"] = 0,
                ["scenes"] = new JArray(nodes.Count == 0
                    ? new JObject()
                    : new JObject { ["nodes"] = new JArray(Enumerable.Range(0, nodes.Count)) })
            };
            // glTF allows no empty arrays, so a doc without meshes leaves them out.
            if (nodes.Count > 0)
            {
                gltf["nodes"] = nodes;
                gltf["meshes"] = meshes;
                gltf["accessors"] = accessors;
                gltf["bufferViews"] = bufferViews;
                var gltfBuffer = new JObject { ["byteLength"] = bin.Length };
                if (!binary)
                    gltfBuffer["uri"] = Constants.TextBufferHeader + Convert.ToBase64String(bin);
                gltf["buffers"] = new JArray(gltfBuffer);
            }
            if (materials.Count > 0)
                gltf["materials"] = materials;

            string json = gltf.ToString(Formatting.None);
            if (!binary)
            {
                File.WriteAllText(fileName, json, new UTF8Encoding(false));
                return true;
            }

            // glTF pads the JSON chunk with spaces rather than zeros, so it is padded as text.
            json += new string(' ', (4 - Encoding.UTF8.GetByteCount(json) % 4) % 4);
            byte[] jsonChunk = Encoding.UTF8.GetBytes(json);
            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(0x46546C67u);  // "glTF"
                writer.Write(2u);
                writer.Write((uint)(12 + 8 + jsonChunk.Length + (bin.Length > 0 ? 8 + bin.Length : 0)));
                writer.Write((uint)jsonChunk.Length);
                writer.Write(0x4E4F534Au);  // "JSON"
                writer.Write(jsonChunk);
                if (bin.Length > 0)
                {
                    writer.Write((uint)bin.Length);
                    writer.Write(0x004E4942u);  // "BIN"
                    writer.Write(bin);
                }
            }
            return true;
        }

        /// <summary>
        /// Appends <paramref name="values"/> to the buffer in a view of their own, padded to four
        /// bytes, and adds <paramref name="accessor"/> on that view; returns its index.
        /// </summary>
        private static int AddAccessor(MemoryStream buffer, JArray bufferViews, JArray accessors, Array values,
            JObject accessor, int target)
        {
            var bytes = new byte[Buffer.ByteLength(values)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            bufferViews.Add(new JObject
            {
                ["buffer"] = 0,
                ["byteOffset"] = buffer.Length,
                ["byteLength"] = bytes.Length,
                ["target"] = target
            });
            buffer.Write(bytes, 0, bytes.Length);
            byte[] padding = Constants.Paddings[(4 - bytes.Length % 4) % 4];
            buffer.Write(padding, 0, padding.Length);

            accessor["bufferView"] = bufferViews.Count - 1;
            accessors.Add(accessor);
            return accessors.Count - 1;
        }
    }
}
