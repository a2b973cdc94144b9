// Stand-in for Grasshopper: params (IGH_Param, GH_PersistentParam<T>, Grasshopper.Kernel.Parameters) and the casting of what they receive.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_InstanceDescription
    {
        bool Optional { get; set; }
        GH_ParamAccess Access { get; set; }
        List<IGH_Param> Sources { get; }
        GH_Structure<IGH_Goo> VolatileData { get; }
        void AddSource(IGH_Param source);
        void SetPersistentData(params object[] values);
    }

    /// <summary>Host part: the common base of all params; holds wires, persistent and volatile data.</summary>
    public abstract class GH_Param : GH_DocumentObject, IGH_Param
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public bool Optional { get; set; }
        public GH_ParamAccess Access { get; set; }
        public List<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public GH_Structure<IGH_Goo> VolatileData { get; } = new GH_Structure<IGH_Goo>();
        internal List<IGH_Goo> PersistentData { get; } = new List<IGH_Goo>();

        public void AddSource(IGH_Param source)
        {
            if (!Sources.Contains(source))
                Sources.Add(source);
        }

        /// <summary>Sets the values used when no wire feeds this param (cast as wired data is).</summary>
        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            PersistentData.AddRange(values.Select(Cast));
        }

        /// <summary>Turns a value into this param's goo type, or throws when it can't.</summary>
        internal abstract IGH_Goo Cast(object data);

        /// <summary>Fills VolatileData from the sources' data (cast branch by branch) or else from the persistent data.</summary>
        internal void CollectData(GH_DocumentObject owner)
        {
            VolatileData.Clear();
            if (Sources.Count == 0)
            {
                if (PersistentData.Count > 0)
                    VolatileData.AppendRange(PersistentData);
                return;
            }
            foreach (IGH_Param source in Sources)
            {
                foreach (List<IGH_Goo> branch in source.VolatileData.Branches)
                {
                    List<IGH_Goo> items = new List<IGH_Goo>();
                    foreach (IGH_Goo goo in branch)
                    {
                        try
                        {
                            items.Add(Cast(goo));
                        }
                        catch (Exception ex)
                        {
                            owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                        }
                    }
                    VolatileData.AppendRange(items);
                }
            }
        }

        internal override IEnumerable<IGH_Param> InputParams => new IGH_Param[] { this };
        internal override IEnumerable<IGH_Param> OutputParams => new IGH_Param[] { this };

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData(this);
        }
    }

    public abstract class GH_Param<T> : GH_Param where T : class, IGH_Goo
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        protected virtual T CastData(object data) => null;

        /// <summary>Already a T: kept; else the param's own cast; else the plain goo of the value, or a T made from it.</summary>
        internal override IGH_Goo Cast(object data)
        {
            if (data == null || data is T)
                return (T)data;
            T cast = CastData(data);
            if (cast != null)
                return cast;
            object value = data is IGH_Goo goo ? goo.ScriptVariable() : data;
            if (GH_Convert.ToGoo(value) is T plain)
                return plain;
            if (!typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                T made = (T)Activator.CreateInstance(typeof(T));
                if (made.CastFrom(data))
                    return made;
            }
            string from = data is IGH_Goo g ? g.TypeName : data.GetType().Name;
            throw new InvalidCastException("Data conversion failed from " + from + " to " + typeof(T).Name);
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);

        protected virtual T PreferredCast(object data) => null;

        protected override T CastData(object data) => PreferredCast(data);
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public abstract class GH_PlainParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        protected GH_PlainParam(string name, string nickname, string description)
            : base(name, nickname, description, "Params", "Primitive")
        {
        }

        /// <summary>
        /// Both prompts cancel at once without asking anything, whereas Grasshopper's own text,
        /// number, integer, boolean and colour params let the user enter persistent values here.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
    }

    public class Param_String : GH_PlainParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments")
        {
        }

        public override Guid ComponentGuid => new Guid("0cf7ea35-d0b6-4274-9b84-3d878c3490a3");
    }

    public class Param_Number : GH_PlainParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers")
        {
        }

        public override Guid ComponentGuid => new Guid("1a9f4c0f-e208-409c-95b9-15590ef4d32d");
    }

    public class Param_Integer : GH_PlainParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers")
        {
        }

        public override Guid ComponentGuid => new Guid("39325a61-7adb-4914-81a9-90162e529269");
    }

    public class Param_Boolean : GH_PlainParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values")
        {
        }

        public override Guid ComponentGuid => new Guid("e7221d7c-f7c5-4b38-9c6d-68a940f1f44d");
    }

    public class Param_Colour : GH_PlainParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of colours")
        {
        }

        public override Guid ComponentGuid => new Guid("66d6f70c-e10a-4463-b56f-18569f9499aa");
    }

    public class Param_Geometry : GH_Param<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry")
        {
        }

        public override Guid ComponentGuid => new Guid("513dccae-8898-40d5-9122-1d6a2e327741");
    }

    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("781de9bf-a018-4373-8c02-f9f773db2f9c");
    }
}
