// Stand-in for Grasshopper: the goo types (Grasshopper.Kernel.Types) that wrap data flowing through params.
using System;
using System.Drawing;
using System.Globalization;
using GH_IO.Serialization;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastTo<Q>(ref Q target);
        bool CastFrom(object source);
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        public virtual T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q)
            {
                target = q;
                return true;
            }
            return false;
        }

        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo)
                source = goo.ScriptVariable();
            if (source is T t)
            {
                m_value = t;
                return true;
            }
            return false;
        }

        public virtual object ScriptVariable() => m_value;

        public override string ToString() => m_value == null ? "Null" : m_value.ToString();

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }

    /// <summary>Host part: goo of a plain convertible value (bool, number, integer, text), cast and archived as invariant text.</summary>
    public abstract class GH_ConvertibleGoo<T> : GH_Goo<T> where T : IConvertible
    {
        protected GH_ConvertibleGoo()
        {
        }

        protected GH_ConvertibleGoo(T value) : base(value)
        {
        }

        public override bool IsValid => m_value != null;

        public override bool CastTo<Q>(ref Q target)
        {
            if (base.CastTo(ref target)) return true;
            if (m_value == null || !typeof(IConvertible).IsAssignableFrom(typeof(Q))) return false;
            try
            {
                target = (Q)Convert.ChangeType(m_value, typeof(Q), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool CastFrom(object source)
        {
            if (base.CastFrom(source)) return true;
            if (source is IGH_Goo goo)
                source = goo.ScriptVariable();
            if (!(source is IConvertible)) return false;
            try
            {
                m_value = (T)Convert.ChangeType(source, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetString("value", Convert.ToString(m_value, CultureInfo.InvariantCulture));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = (T)Convert.ChangeType(reader.GetString("value"), typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
    }

    public class GH_Boolean : GH_ConvertibleGoo<bool>
    {
        public GH_Boolean()
        {
        }

        public GH_Boolean(bool bool_value) : base(bool_value)
        {
        }

        public override string TypeName => "Boolean";
        public override string TypeDescription => "Represents a boolean value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
    }

    public class GH_Number : GH_ConvertibleGoo<double>
    {
        public GH_Number()
        {
        }

        public GH_Number(double number) : base(number)
        {
        }

        public override string TypeName => "Number";
        public override string TypeDescription => "Represents a floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
    }

    public class GH_Integer : GH_ConvertibleGoo<int>
    {
        public GH_Integer()
        {
        }

        public GH_Integer(int integer) : base(integer)
        {
        }

        public override string TypeName => "Integer";
        public override string TypeDescription => "Represents an integer number";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
    }

    public class GH_String : GH_ConvertibleGoo<string>
    {
        public GH_String()
        {
        }

        public GH_String(string text) : base(text)
        {
        }

        public override string TypeName => "Text";
        public override string TypeDescription => "Represents a text fragment";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour()
        {
        }

        public GH_Colour(Color colour) : base(colour)
        {
        }

        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "Represents an ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("argb", m_value.ToArgb());
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = Color.FromArgb(reader.GetInt32("argb"));
            return true;
        }
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper()
        {
        }

        public GH_ObjectWrapper(object data) : base(data)
        {
        }

        public override bool IsValid => m_value != null;
        public override string TypeName => m_value == null ? "Object" : m_value.GetType().Name;
        public override string TypeDescription => "Wraps any object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
    }

    /// <summary>Host part: geometry goo, archived as the geometry's JSON.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T geometry) : base(geometry)
        {
        }

        public override bool IsValid => m_value != null;
        public override string TypeDescription => "Represents a " + TypeName;

        public override bool Write(GH_IWriter writer)
        {
            writer.SetString("json", JsonConvert.SerializeObject(m_value));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = JsonConvert.DeserializeObject<T>(reader.GetString("json"));
            return true;
        }
    }

    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        public GH_Brep()
        {
        }

        public GH_Brep(Brep brep) : base(brep)
        {
        }

        public override string TypeName => "Brep";
        public override IGH_Goo Duplicate() => new GH_Brep(m_value);
    }

    public class GH_Surface : GH_GeometricGoo<Brep>
    {
        public GH_Surface()
        {
        }

        public GH_Surface(Brep brep) : base(brep)
        {
        }

        public override string TypeName => "Surface";
        public override IGH_Goo Duplicate() => new GH_Surface(m_value);

        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo)
                source = goo.ScriptVariable();
            if (source is Surface surface)
                source = surface.ToBrep();
            return base.CastFrom(source);
        }
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh()
        {
        }

        public GH_Mesh(Mesh mesh) : base(mesh)
        {
        }

        public override string TypeName => "Mesh";
        public override IGH_Goo Duplicate() => new GH_Mesh(m_value);
    }

    public class GH_Line : GH_GeometricGoo<Line>
    {
        public GH_Line()
        {
        }

        public GH_Line(Line line) : base(line)
        {
        }

        public override string TypeName => "Line";
        public override IGH_Goo Duplicate() => new GH_Line(m_value);
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point()
        {
        }

        public GH_Point(Point3d point) : base(point)
        {
        }

        public override string TypeName => "Point";
        public override IGH_Goo Duplicate() => new GH_Point(m_value);
    }

    /// <summary>The plain goo of a value, as a param without a preferred cast receives it.</summary>
    public static class GH_Convert
    {
        public static IGH_GeometricGoo ToGeometricGoo(object data) => ToGoo(data) as IGH_GeometricGoo;

        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case bool b: return new GH_Boolean(b);
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case string s: return new GH_String(s);
                case Color c: return new GH_Colour(c);
                case Brep brep: return new GH_Brep(brep);
                case Surface surface: return new GH_Surface(surface.ToBrep());
                case Mesh mesh: return new GH_Mesh(mesh);
                case Line line: return new GH_Line(line);
                case Point3d point: return new GH_Point(point);
                default: return new GH_ObjectWrapper(data);
            }
        }
    }
}
