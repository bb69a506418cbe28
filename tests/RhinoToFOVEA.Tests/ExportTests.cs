/*
 * Builds a fresh Rhino document for each test and adds box meshes, some with named render
 * materials. It exports them to a temporary .glb and checks the warnings the material validation
 * returns. Two tests read the GLB's JSON chunk directly to check that Rhino's Z-up coordinates
 * come out Y-up. Two more check the bottom-centre origin computed over the document's objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Export_glTF;
using glTF_BinExporter;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;
using Xunit;

namespace RhinoToFOVEA.Tests
{
    /// <summary>The GLB export, read back through the material check, and the model's origin.</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets an empty document and its
        /// own file name.
        /// </summary>
        private readonly RhinoDoc _doc = RhinoDoc.Create(null);
        private readonly string _glbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".glb");

        public void Dispose() => File.Delete(_glbPath);

        private RhinoObject AddBox(Point3d min, Point3d max, string materialName = null)
        {
            // AddMesh returns the new object's id, and FindId turns it back into the object so its
            // render material can be set. The box has one face per side.
            RhinoObject box = _doc.Objects.FindId(_doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(min, max), 1, 1, 1)));
            if (materialName != null)
                box.RenderMaterial = new RenderMaterial { Name = materialName };
            return box;
        }

        /// <summary>
        /// Fails the test if either the export or the read-back fails, so callers only see the
        /// warnings.
        /// </summary>
        private List<string> ExportAndValidate(bool exportMaterials = true)
        {
            FileGltfWriteOptions options = Export_glTFPlugin.GetSavedOptions();
            options.ExportMaterials = exportMaterials;
            Assert.True(Export_glTFPlugin.DoExport(_glbPath, options, true, _doc, _doc.Objects, _doc.RenderSettings.LinearWorkflow));
            Assert.True(GlbValidationUtils.TryValidateMaterials(_glbPath, out List<string> warnings));
            return warnings;
        }

        [Fact]
        public void MeshesWithMaterials_GiveNoWarnings()
        {
            AddBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1), "Oak");
            AddBox(new Point3d(2, 0, 0), new Point3d(3, 1, 1), "Steel");

            Assert.Empty(ExportAndValidate());
        }

        [Fact]
        public void MeshWithoutMaterial_FallsBackToTheDefaultMaterial()
        {
            AddBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1), "Oak");
            AddBox(new Point3d(2, 0, 0), new Point3d(3, 1, 1));

            string warning = Assert.Single(ExportAndValidate());
            Assert.Contains("fell back to Rhino's default material", warning);
        }

        [Fact]
        public void MaterialsOff_LeavesPrimitivesWithoutMaterial()
        {
            AddBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1), "Oak");

            string warning = Assert.Single(ExportAndValidate(exportMaterials: false));
            Assert.Contains("1 of 1 mesh primitives have no material assigned", warning);
        }

        [Fact]
        public void DocWithoutMeshes_GivesAValidGlbWithoutGeometry()
        {
            // A document with no objects still exports and validates, and the only warning is this
            // exact no-geometry message.
            Assert.Equal(new[] { "The exported GLB contains no mesh geometry." }, ExportAndValidate());
        }

        [Fact]
        public void FileThatIsNotGltf_FailsValidation()
        {
            // Plain text with no GLB header and no JSON. Validation is expected to return false
            // with a single read-back warning.
            File.WriteAllText(_glbPath, "not a model");

            Assert.False(GlbValidationUtils.TryValidateMaterials(_glbPath, out List<string> warnings));
            Assert.Contains("could not be read back", Assert.Single(warnings));
        }

        [Fact]
        public void ZUpMapsToYUp()
        {
            // The box spans x 0..1, y 0..2, z 0..5. Mapping (x, y, z) to (x, z, -y) gives max (1,
            // 5, 0) and min (0, 0, -2), which the POSITION accessor's bounds must match.
            AddBox(new Point3d(0, 0, 0), new Point3d(1, 2, 5), "Oak");
            ExportAndValidate();

            byte[] glb = File.ReadAllBytes(_glbPath);
            // A GLB keeps its JSON chunk length at byte 12 and the JSON itself from byte 20, after
            // the 12-byte header and the chunk's length and type fields.
            JObject gltf = JObject.Parse(Encoding.UTF8.GetString(glb, 20, BitConverter.ToInt32(glb, 12)));
            JToken position = gltf["accessors"][(int)gltf["meshes"][0]["primitives"][0]["attributes"]["POSITION"]];
            Assert.Equal(new[] { 1.0, 5.0, 0.0 }, position["max"].Values<double>());
            Assert.Equal(new[] { 0.0, 0.0, -2.0 }, position["min"].Values<double>());
            // Bytes 8 to 11 of the header hold the whole file's length.
            Assert.Equal(glb.Length, BitConverter.ToInt32(glb, 8));
        }

        [Fact]
        public void BottomCenter_IsTheUnionBoxsXYCentreAtItsLowestZ()
        {
            // The union box is x 0..4, y 0..6, z 2..5, so the origin is (2, 3, 2). The empty mesh
            // is expected to leave it unchanged.
            AddBox(new Point3d(0, 0, 3), new Point3d(1, 6, 5));
            AddBox(new Point3d(3, 0, 2), new Point3d(4, 1, 4));
            _doc.Objects.AddMesh(new Mesh());

            Assert.True(RhinoToFOVEAcmd.TryComputeCommonBottomCenterBBoxXY(_doc.Objects, out Point3d origin));
            Assert.Equal(new Point3d(2, 3, 2), origin);
        }

        [Fact]
        public void BottomCenter_WithoutAValidObject_IsUnset()
        {
            _doc.Objects.AddMesh(new Mesh());

            // With no valid object, and again with a null collection, the call returns false and
            // the origin is Point3d.Unset.
            Assert.False(RhinoToFOVEAcmd.TryComputeCommonBottomCenterBBoxXY(_doc.Objects, out Point3d origin));
            Assert.Equal(Point3d.Unset, origin);
            Assert.False(RhinoToFOVEAcmd.TryComputeCommonBottomCenterBBoxXY(null, out _));
        }
    }
}
