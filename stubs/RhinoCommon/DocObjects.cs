// Stand-in for Rhino (RhinoCommon), which is on no registry: a doc's objects, their materials and
// the table that holds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
    public enum ObjectType
    {
        None,
        Point,
        PointSet,
        Curve,
        Brep,
        Mesh,
        Extrusion,
        SubD,
        InstanceReference
    }

    /// <summary>An object of a doc: its geometry, render material and selection.</summary>
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectType objectType)
        {
            Geometry = geometry;
            ObjectType = objectType;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectType ObjectType { get; }

        /// <summary>Nothing deletes objects in this stand-in.</summary>
        public bool IsDeleted => false;

        /// <summary>The object's own render material; null when it has none.</summary>
        public RenderMaterial RenderMaterial { get; set; }

        internal bool IsSelected { get; private set; }

        /// <summary>Selects or deselects the object; returns 1 when it is selected, else 0.</summary>
        public int Select(bool on)
        {
            IsSelected = on;
            return on ? 1 : 0;
        }
    }

    public class Material
    {
        /// <summary>Rhino's material for the objects that have none of their own.</summary>
        public static Material DefaultMaterial { get; } = new Material
        {
            RenderMaterial = new RenderMaterial { Name = "Default", DiffuseColor = Color.White }
        };

        public RenderMaterial RenderMaterial { get; private set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The objects of a doc, in the order they were added.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        /// <summary>Adds an object holding the mesh and returns its id.</summary>
        public Guid AddMesh(Mesh mesh)
        {
            var rhinoObject = new RhinoObject(mesh, ObjectType.Mesh);
            _objects.Add(rhinoObject);
            return rhinoObject.Id;
        }

        public RhinoObject FindId(Guid id) => _objects.Find(o => o.Id == id);

        /// <summary>This stand-in holds no lights or grips, so both flags change nothing.</summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.IsSelected);

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
