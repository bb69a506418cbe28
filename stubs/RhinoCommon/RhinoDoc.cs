// Stand-in for Rhino (RhinoCommon), which is on no registry: the plain part of Rhino's API that the
// plug-in and the host example call, so that the plug-in's own code runs outside Rhino.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Application = Eto.Forms.Application;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Render;

namespace Rhino
{
    /// <summary>A model: its name, objects and render settings.</summary>
    public class RhinoDoc
    {
        /// <summary>The doc that commands run on; the last one created.</summary>
        public static RhinoDoc ActiveDoc { get; private set; }

        /// <summary>The model's file name, such as "Chair.3dm"; empty while unsaved.</summary>
        public string Name { get; set; } = "";
        public ObjectTable Objects { get; } = new ObjectTable();
        public RenderSettings RenderSettings { get; } = new RenderSettings();

        /// <summary>Creates an empty doc and makes it the active one; no template is read here.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        /// <summary>
        /// Writes the objects that the options pick, a line each with its type, id, material and
        /// vertices: a plain form of this stand-in's own, since no real .3dm can be made here.
        /// </summary>
        public bool WriteFile(string path, FileWriteOptions options)
        {
            IEnumerable<RhinoObject> objects = options.WriteSelectedObjectsOnly
                ? Objects.GetSelectedObjects(false, false)
                : Objects;
            File.WriteAllLines(path, objects.Select(o =>
                $"{o.ObjectType} {o.Id} material=\"{o.RenderMaterial?.Name}\" vertices=" +
                string.Join(" ", ((o.Geometry as Geometry.Mesh)?.Vertices ?? new List<Geometry.Point3d>())
                    .Select(v => $"({v.X},{v.Y},{v.Z})"))));
            return true;
        }
    }

    /// <summary>The application: its command history, UI thread and command line.</summary>
    public static class RhinoApp
    {
        /// <summary>The console stands for Rhino's command history.</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Lets the UI handle what is pending, one iteration of the Eto loop.</summary>
        public static void Wait() => Application.Instance?.RunIteration();

        /// <summary>Runs the method on the UI thread and waits for it; without a UI, here.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            if (Application.Instance == null)
                method.DynamicInvoke(args);
            else
                Application.Instance.Invoke(() => method.DynamicInvoke(args));
        }

        /// <summary>
        /// Runs the command of that English name on the active doc, scripted when the name starts
        /// with '-', as Rhino does. True when the command succeeded.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = script.Trim().TrimStart('-');
            RunMode mode = script.Trim().StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
            Command command = Command.Find(name);
            if (command == null)
            {
                WriteLine("Unknown command: " + name);
                return false;
            }

            if (echo)
                WriteLine("Command: " + script);
            Result result = command.Run(RhinoDoc.ActiveDoc, mode);
            if (echo)
                WriteLine(name + " ended: " + result);
            return result == Result.Success;
        }
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Cancel,
        Failure
    }

    public enum RunMode
    {
        Interactive,
        Scripted
    }

    /// <summary>A command that Rhino runs by its English name.</summary>
    public abstract class Command
    {
        // Rhino keeps every command that its plug-ins create, to run them by name.
        private static readonly List<Command> Registered = new List<Command>();

        protected Command()
        {
            Registered.Add(this);
        }

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);

        /// <summary>The command created last under that name, ignoring case.</summary>
        internal static Command Find(string englishName) =>
            Registered.LastOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Rhino.PlugIns
{
    /// <summary>The base of the class that Rhino loads with a plug-in's assembly.</summary>
    public abstract class PlugIn
    {
    }
}
