// Working replacement of the glTF2Loader package, which is not served: it loads the parts of a
// glTF model that the plug-in reads, from a .glb or a .gltf file.
using System;
using System.IO;
using System.Text;
using glTFLoader.Schema;
using Newtonsoft.Json;

namespace glTFLoader
{
    public static class Interface
    {
        private const uint GlbMagic = 0x46546C67;  // "glTF"
        private const uint JsonChunkType = 0x4E4F534A;  // "JSON"

        /// <summary>
        /// Reads a binary .glb (a 12-byte header, then the JSON chunk) or a .gltf's JSON text;
        /// throws when the file is neither.
        /// </summary>
        public static Gltf LoadModel(string filePath)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            string json;
            if (bytes.Length >= 4 && BitConverter.ToUInt32(bytes, 0) == GlbMagic)
            {
                if (bytes.Length < 20 || BitConverter.ToUInt32(bytes, 16) != JsonChunkType)
                    throw new InvalidDataException("The GLB's first chunk is not JSON.");
                json = Encoding.UTF8.GetString(bytes, 20, (int)BitConverter.ToUInt32(bytes, 12));
            }
            else
            {
                json = Encoding.UTF8.GetString(bytes);
            }

            return JsonConvert.DeserializeObject<Gltf>(json)
                ?? throw new InvalidDataException("The file holds no glTF model.");
        }
    }
}

namespace glTFLoader.Schema
{
    public class Gltf
    {
        [JsonProperty("meshes")]
        public Mesh[] Meshes { get; set; }

        [JsonProperty("materials")]
        public Material[] Materials { get; set; }
    }

    public class Mesh
    {
        [JsonProperty("primitives")]
        public MeshPrimitive[] Primitives { get; set; }
    }

    public class MeshPrimitive
    {
        /// <summary>glTF's primitive modes, by their numbers in the file.</summary>
        public enum ModeEnum
        {
            POINTS = 0,
            LINES = 1,
            LINE_LOOP = 2,
            LINE_STRIP = 3,
            TRIANGLES = 4,
            TRIANGLE_STRIP = 5,
            TRIANGLE_FAN = 6
        }

        [JsonProperty("material")]
        public int? Material { get; set; }

        /// <summary>glTF's default when the file gives none.</summary>
        [JsonProperty("mode")]
        public ModeEnum Mode { get; set; } = ModeEnum.TRIANGLES;
    }

    public class Material
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
