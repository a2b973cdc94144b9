// Stand-in for Grasshopper: the kernel (Grasshopper.Kernel) - document objects, components, their params and data access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }

    /// <summary>
    /// Grasshopper's GH_Exposure is a flags enum with more levels, such as obscure, and hidden
    /// there is -1; here the values are plain ordinals.
    /// </summary>
    public enum GH_Exposure
    {
        hidden,
        primary,
        secondary,
        tertiary,
        quarternary
    }

    public enum GH_GetterResult
    {
        success,
        cancel
    }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
        RhinoViewport Viewport { get; }
    }

    /// <summary>
    /// Grasshopper's IGH_DataAccess has more members, such as Iteration and SetDataTree; this stub
    /// offers only these.
    /// </summary>
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetData(string paramName, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
    }

    /// <summary>Anything placed in a document: components and params.</summary>
    public abstract class GH_DocumentObject : IGH_InstanceDescription
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        protected virtual string HtmlHelp_Source() => null;

        /// <summary>Host part: the icon and help page the host shows for this object.</summary>
        public Bitmap Icon_24x24 => Icon;
        public string HtmlHelp => HtmlHelp_Source();

        internal GH_Document Document { get; set; }
        internal bool Expired { get; set; } = true;

        public GH_Document OnPingDocument() => Document;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        /// <summary>Host part: the messages of the last solution, per level.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        public GH_RuntimeMessageLevel RuntimeMessageLevel => m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);

        public void ClearRuntimeMessages() => m_messages.Clear();

        /// <summary>Drops this object's results (and those downstream of it); with recompute the document solves again.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            if (Document == null)
            {
                Expired = true;
                return;
            }
            Document.Expire(this);
            if (recompute)
                Document.NewSolution(false);
        }

        /// <summary>
        /// This stub writes only NickName; Grasshopper's document objects also store the name,
        /// description and instance id.
        /// </summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            string nickname = NickName;
            if (reader.TryGetString("NickName", ref nickname))
                NickName = nickname;
            return true;
        }

        internal abstract IEnumerable<IGH_Param> InputParams { get; }
        internal abstract IEnumerable<IGH_Param> OutputParams { get; }
        internal abstract void ComputeData();
    }

    public abstract class GH_ParamManager
    {
        private readonly GH_Component m_owner;
        private readonly bool m_input;

        internal GH_ParamManager(GH_Component owner, bool input)
        {
            m_owner = owner;
            m_input = input;
        }

        private List<IGH_Param> Target => m_input ? m_owner.Params.Input : m_owner.Params.Output;

        public IGH_Param this[int index] => Target[index];

        public int ParamCount => Target.Count;

        public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
        {
            parameter.Name = name;
            parameter.NickName = nickname;
            parameter.Description = description;
            parameter.Access = access;
            Target.Add(parameter);
            return Target.Count - 1;
        }

        /// <summary>
        /// This stub has only six typed adders; Grasshopper's param manager has many more, such as
        /// AddIntegerParameter and AddBrepParameter.
        /// </summary>
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Boolean(), name, nickname, description, access);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Geometry(), name, nickname, description, access);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Colour(), name, nickname, description, access);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
    }

    public class GH_ComponentParamServer
    {
        private readonly GH_Component m_owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            m_owner = owner;
        }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public void RegisterInputParam(IGH_Param new_param) => Input.Add(new_param);
        public void RegisterInputParam(IGH_Param new_param, int index) => Input.Insert(index, new_param);
        public void RegisterOutputParam(IGH_Param new_param) => Output.Add(new_param);
        public void RegisterOutputParam(IGH_Param new_param, int index) => Output.Insert(index, new_param);

        /// <summary>Removes an input and its wires.</summary>
        public void UnregisterInputParameter(IGH_Param param)
        {
            Input.Remove(param);
            param.Sources.Clear();
        }

        /// <summary>Removes an output and the wires that leave it.</summary>
        public void UnregisterOutputParameter(IGH_Param param)
        {
            Output.Remove(param);
            if (m_owner.Document != null)
                foreach (IGH_Param recipient in m_owner.Document.Objects.SelectMany(o => o.InputParams))
                    recipient.Sources.Remove(param);
        }
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_ComponentAttributes m_attributes;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, true)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, false)
            {
            }
        }

        public GH_ComponentParamServer Params { get; }

        /// <summary>Hidden: the component draws no preview.</summary>
        public bool Hidden { get; set; }

        public virtual IEnumerable<string> Keywords => null;

        public GH_ComponentAttributes Attributes
        {
            get
            {
                if (m_attributes == null)
                    CreateAttributes();
                return m_attributes;
            }
        }

        public virtual void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// This stub always returns an empty box; Grasshopper's component returns the bounding box
        /// of its outputs' previewable data.
        /// </summary>
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        /// <summary>
        /// Both preview methods are empty in this stub; Grasshopper's base component draws the
        /// preview of its outputs' geometry.
        /// </summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        /// <summary>
        /// This stub bakes nothing; Grasshopper's base component bakes its outputs' bake-aware data
        /// and adds the new ids to obj_ids.
        /// </summary>
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
        }

        internal override IEnumerable<IGH_Param> InputParams => Params.Input;
        internal override IEnumerable<IGH_Param> OutputParams => Params.Output;

        /// <summary>Host part: collects the inputs, then runs SolveInstance once per item of the longest item-access input.</summary>
        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (IGH_Param output in Params.Output)
                output.VolatileData.Clear();
            foreach (IGH_Param input in Params.Input)
                ((GH_Param)input).CollectData(this);

            IGH_Param missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.DataCount == 0);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + missing.NickName + " failed to collect data");
                return;
            }

            // All branches are flattened, and only item-access inputs are counted. Grasshopper
            // instead matches inputs branch by branch along their data tree paths, so inputs with
            // several branches solve differently here.
            int iterations = Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => p.VolatileData.DataCount).DefaultIfEmpty(1).Max();
            for (int i = 0; i < Math.Max(1, iterations); i++)
            {
                try
                {
                    SolveInstance(new GH_DataAccess(this, i));
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                }
            }
        }
    }

    /// <summary>Host part: what SolveInstance reads and writes in one iteration.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component m_owner;
        private readonly int m_iteration;

        public GH_DataAccess(GH_Component owner, int iteration)
        {
            m_owner = owner;
            m_iteration = iteration;
        }

        private int IndexOf(List<IGH_Param> list, string name)
        {
            int index = list.FindIndex(p => p.Name == name);
            return index >= 0 ? index : list.FindIndex(p => p.NickName == name);
        }

        private bool Cast<T>(IGH_Goo goo, ref T destination)
        {
            if (goo == null) return false;
            if (goo is T t)
            {
                destination = t;
                return true;
            }
            if (goo.CastTo(ref destination)) return true;
            if (goo.ScriptVariable() is T value)
            {
                destination = value;
                return true;
            }
            m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid cast: " + goo.TypeName + " » " + typeof(T).Name);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= m_owner.Params.Input.Count) return false;
            List<IGH_Goo> items = m_owner.Params.Input[index].VolatileData.AllData(false).ToList();
            if (items.Count == 0) return false;
            // Past the end of a shorter input, the last item repeats, as in Grasshopper's
            // longest-list default, but here across all branches flattened together.
            return Cast(items[Math.Min(m_iteration, items.Count - 1)], ref destination);
        }

        public bool GetData<T>(string name, ref T destination) => GetData(IndexOf(m_owner.Params.Input, name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= m_owner.Params.Input.Count) return false;
            List<IGH_Goo> items = m_owner.Params.Input[index].VolatileData.AllData(false).ToList();
            foreach (IGH_Goo goo in items)
            {
                T item = default(T);
                Cast(goo, ref item);
                list.Add(item);
            }
            return items.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= m_owner.Params.Input.Count) return false;
            foreach (List<IGH_Goo> branch in m_owner.Params.Input[index].VolatileData.Branches)
                tree.AppendRange(branch.Select(goo => goo is T t ? t : default(T)));
            return true;
        }

        private bool Set(int index, IEnumerable data, bool asList)
        {
            if (index < 0 || index >= m_owner.Params.Output.Count) return false;
            GH_Param param = (GH_Param)m_owner.Params.Output[index];
            try
            {
                List<IGH_Goo> items = data.Cast<object>().Select(param.Cast).ToList();
                if (asList)
                    param.VolatileData.AppendRange(items);
                else
                    items.ForEach(param.VolatileData.Append);
                return true;
            }
            catch (Exception ex)
            {
                m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return false;
            }
        }

        public bool SetData(int paramIndex, object data) => Set(paramIndex, new[] { data }, false);
        public bool SetData(string paramName, object data) => SetData(IndexOf(m_owner.Params.Output, paramName), data);
        public bool SetDataList(int paramIndex, IEnumerable data) => Set(paramIndex, data, true);
    }

    /// <summary>A plug-in library's description; the component server fills Location when it loads the library.</summary>
    public abstract class GH_AssemblyInfo
    {
        /// <summary>
        /// Grasshopper's GH_AssemblyInfo also has members such as Version and AuthorContact, which
        /// this stub lacks.
        /// </summary>
        public virtual string Name => null;
        public virtual string Description => null;
        public virtual Bitmap Icon => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public string Location { get; internal set; }
    }
}
