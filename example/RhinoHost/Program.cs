// Plays Rhino's part for the plug-in, since Rhino is not on this machine: an Eto application, a
// doc with a chair in it, the plug-in loaded, and its command run from the command line.
using System;
using Eto.Forms;
using Export_glTF;
using glTF_BinExporter;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace RhinoHost
{
    internal static class Program
    {
        /// <summary>
        /// Runs the command typed as the first argument, RhinoToFOVEA unless given; a leading '-'
        /// runs it scripted.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string script = args.Length > 0 ? args[0] : "RhinoToFOVEA";
            var app = new Application(new Eto.GtkSharp.Platform());

            RhinoDoc doc = RhinoDoc.Create(null);
            doc.Name = "Chair.3dm";
            RhinoObject seat = AddBox(doc, new Point3d(0, 0, 4), new Point3d(4, 4, 5));
            seat.RenderMaterial = new RenderMaterial { Name = "Oak", DiffuseColor = System.Drawing.Color.FromArgb(181, 137, 87) };
            seat.Select(true);
            foreach (var (x, y) in new[] { (0.0, 0.0), (3.5, 0.0), (0.0, 3.5), (3.5, 3.5) })
                AddBox(doc, new Point3d(x, y, 0), new Point3d(x + 0.5, y + 0.5, 4));

            // Rhino creates the plug-in class and each of its commands when it loads the plug-in.
            new Export_glTFPlugin();
            new RhinoToFOVEAcmd();

            bool succeeded = false;
            app.Initialized += (s, e) => app.AsyncInvoke(() =>
            {
                succeeded = RhinoApp.RunScript(script, true);
                app.Quit();
            });
            app.Run();

            Console.WriteLine(script + (succeeded ? " succeeded." : " did not succeed."));
            return succeeded ? 0 : 1;
        }

        private static RhinoObject AddBox(RhinoDoc doc, Point3d min, Point3d max) =>
            doc.Objects.FindId(doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(min, max), 1, 1, 1)));
    }
}
