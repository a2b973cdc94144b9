// Stand-in for Rhino (RhinoCommon): RhinoDoc keeping baked objects, and Rhino.DocObjects.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectColorSource
    {
        ColorFromLayer,
        ColorFromObject
    }

    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum TextVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    public class ObjectAttributes
    {
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; }
    }

    public class RhinoObject
    {
        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
    }

    /// <summary>The objects of a RhinoDoc, in the order they were added.</summary>
    public class ObjectTable : List<RhinoObject>
    {
        private Guid AddObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            RhinoObject obj = new RhinoObject { Geometry = geometry, Attributes = attributes ?? new ObjectAttributes() };
            Add(obj);
            return obj.Id;
        }

        /// <summary>
        /// Adds without any validity check and always returns a new id, whereas RhinoCommon returns
        /// Guid.Empty when it cannot add the object.
        /// </summary>
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => AddObject(brep, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => AddObject(mesh, attributes);
    }
}
