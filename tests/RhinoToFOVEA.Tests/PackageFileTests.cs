/*
 * Writes the package's metadata.json and properties.json through Utils into a per-test temporary
 * folder, then parses them back to check their keys. It also builds zips with ZipUtils to check
 * entry names and the error for a missing path. The assembly attribute turns off parallel runs for
 * every test class in the assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests share the registry and the one Eto application, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoToFOVEA.Tests
{
    /// <summary>The files that go into the package: metadata.json, properties.json and the zip.</summary>
    public class PackageFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "RhinoToFOVEA.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, and not every test creates this one.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Only the formats vary between calls; the other arguments are fixed.
        /// </summary>
        private JObject WriteMetadata(params string[] formats)
        {
            string path = Path.Combine(_folder, "metadata.json");
            Utils.WriteMetadata(path, "Chair", "Oak chair", "Chair", formats);
            return JObject.Parse(File.ReadAllText(path));
        }

        private JObject WriteProperties(string proxyType, bool useOrigin)
        {
            string path = Path.Combine(_folder, "properties.json");
            Utils.WriteProperties(path, proxyType, useOrigin);
            return JObject.Parse(File.ReadAllText(path));
        }

        [Fact]
        public void WriteMetadata_DropsBlankAndDuplicateFormatsAndExpandsEnscape()
        {
            // Expected trace: " glb" is trimmed and kept, "GLB" drops as a case-insensitive
            // duplicate of it, the blank entry drops, and "Enscape" becomes the two Enscape format
            // names.
            JObject metadata = WriteMetadata(" glb", "GLB", " ", "Enscape");

            Assert.Equal("Chair", (string)metadata["categoryName"]);
            Assert.Equal("Oak chair", (string)metadata["contentName"]);
            Assert.Equal(new[] { "glb", "ENSCAPE_ASSET", "ENSCAPE_PACKAGE" }, metadata["formats"].Values<string>());
        }

        [Fact]
        public void WriteMetadata_FallsBackToTheDefaultsWhenNoFormatIsLeft()
        {
            // Only blank entries are given, so nothing is left and the defaults RPC and GLB are
            // written.
            Assert.Equal(new[] { "RPC", "GLB" }, WriteMetadata("", "  ")["formats"].Values<string>());
        }

        [Fact]
        public void WriteProperties_WritesEachProxyTypeAndTheOriginKeys()
        {
            // A simplified mesh carries a decimate amount of 0.5 and no low-poly key. With
            // useOrigin false, saveProjectOrigin is left out entirely rather than written as
            // false.
            JObject simplified = WriteProperties(FOVEAProxyMeshType.SimplifiedMesh, false);
            Assert.Equal("Simplified Mesh", (string)simplified["proxyMesh"]);
            Assert.Equal(0.5, (double)simplified["decimateAmount"]);
            Assert.Null(simplified["useLowPoly"]);
            Assert.Null(simplified["saveProjectOrigin"]);

            // The low-poly type shares the proxy name and is told apart only by useLowPoly.
            JObject lowPoly = WriteProperties(FOVEAProxyMeshType.SimplifiedMeshLowPoly, false);
            Assert.Equal("Simplified Mesh", (string)lowPoly["proxyMesh"]);
            Assert.True((bool)lowPoly["useLowPoly"]);

            // A billboard has no decimate amount. With useOrigin true, the origin flag and the
            // Exporter key are written.
            JObject billboard = WriteProperties(FOVEAProxyMeshType.Billboard, true);
            Assert.Equal("Billboard", (string)billboard["proxyMesh"]);
            Assert.Null(billboard["decimateAmount"]);
            Assert.Equal("Rhino", (string)billboard["Exporter"]);
            Assert.True((bool)billboard["saveProjectOrigin"]);
        }

        [Fact]
        public void CreateZipFromPaths_PutsFilesAtTheRootAndFoldersUnderTheirName()
        {
            string file = Path.Combine(_folder, "model.glb");
            string nested = Path.Combine(_folder, "source", "parts", "model.3dm");
            Directory.CreateDirectory(Path.GetDirectoryName(nested));
            File.WriteAllText(file, "glb");
            File.WriteAllText(nested, "3dm");
            string zip = Path.Combine(_folder, "package.zip");

            // One plain file and one folder: the file goes in under its bare name, and the
            // folder's contents go under the folder's name with forward slashes.
            ZipUtils.CreateZipFromPaths(zip, new[] { file, Path.Combine(_folder, "source") });

            // Entries are sorted before comparing, so their order inside the archive does not
            // matter.
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "model.glb", "source/parts/model.3dm" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
        }

        [Fact]
        public void CreateZipFromPaths_ThrowsOnAMissingPath()
        {
            Assert.Throws<FileNotFoundException>(() =>
                ZipUtils.CreateZipFromPaths(Path.Combine(_folder, "package.zip"), new[] { Path.Combine(_folder, "missing.glb") }));
        }
    }
}
