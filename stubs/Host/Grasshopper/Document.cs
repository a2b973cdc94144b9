// Stand-in for Grasshopper: the document (host part) - holds components and wires, solves in dependency order, previews, saves to and opens from XML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private bool m_solving;
        private bool m_again;
        private PointF m_next = new PointF(20f, 20f);
        private float m_rowBottom;

        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();

        /// <summary>Adds a component or a loose param; a component without a pivot is placed right of the last one (rows 1200 wide).</summary>
        public void AddObject(GH_DocumentObject obj)
        {
            obj.Document = this;
            obj.Expired = true;
            Objects.Add(obj);
            if (obj is GH_Component component && component.Attributes.Pivot == PointF.Empty)
            {
                GH_ComponentAttributes attributes = component.Attributes;
                attributes.Pivot = m_next;
                attributes.PerformLayout();
                if (m_next.X > 20f && attributes.Bounds.Right > 1200f)
                {
                    attributes.Pivot = m_next = new PointF(20f, m_rowBottom + 40f);
                    attributes.PerformLayout();
                }
                m_next = new PointF(attributes.Bounds.Right + 40f, m_next.Y);
                m_rowBottom = Math.Max(m_rowBottom, attributes.Bounds.Bottom);
            }
        }

        private IEnumerable<GH_DocumentObject> Recipients(GH_DocumentObject obj) =>
            Objects.Where(o => o.InputParams.Any(p => p.Sources.Intersect(obj.OutputParams).Any()));

        private GH_DocumentObject OwnerOf(IGH_Param param) => Objects.FirstOrDefault(o => o.OutputParams.Contains(param));

        internal void Expire(GH_DocumentObject obj)
        {
            obj.Expired = true;
            foreach (GH_DocumentObject recipient in Recipients(obj).ToList())
                if (!recipient.Expired)
                    Expire(recipient);
        }

        /// <summary>Solves every expired object after the objects it takes data from; an expiry during the solution solves again (at most 10 passes).</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                Objects.ForEach(o => o.Expired = true);
            if (m_solving)
            {
                m_again = true;
                return;
            }
            m_solving = true;
            try
            {
                for (int pass = 0; pass < 10; pass++)
                {
                    m_again = false;
                    HashSet<GH_DocumentObject> visited = new HashSet<GH_DocumentObject>();
                    foreach (GH_DocumentObject obj in Objects.ToList())
                        Solve(obj, visited);
                    if (!m_again) break;
                }
            }
            finally
            {
                m_solving = false;
            }
        }

        private void Solve(GH_DocumentObject obj, HashSet<GH_DocumentObject> visited)
        {
            if (!obj.Expired || !visited.Add(obj)) return;
            foreach (IGH_Param source in obj.InputParams.SelectMany(p => p.Sources).ToList())
            {
                GH_DocumentObject upstream = OwnerOf(source);
                if (upstream != null && upstream != obj)
                    Solve(upstream, visited);
            }
            obj.Expired = false;
            obj.ComputeData();
        }

        /// <summary>Lets every component that is not Hidden draw its preview into the display.</summary>
        public void DrawPreview(DisplayPipeline display)
        {
            GH_PreviewArgs args = new GH_PreviewArgs(display, new RhinoViewport());
            foreach (GH_Component component in Objects.OfType<GH_Component>().Where(c => !c.Hidden))
            {
                component.DrawViewportWires(args);
                component.DrawViewportMeshes(args);
            }
        }

        private class GH_PreviewArgs : IGH_PreviewArgs
        {
            public GH_PreviewArgs(DisplayPipeline display, RhinoViewport viewport)
            {
                Display = display;
                Viewport = viewport;
            }

            public DisplayPipeline Display { get; }
            public RhinoViewport Viewport { get; }
        }

        /// <summary>Writes every object (through its Write), its params' persistent data and its wires to an XML file.</summary>
        public void SaveAs(string path)
        {
            GH_Chunk root = new GH_Chunk("Definition");
            root.SetInt32("ObjectCount", Objects.Count);
            for (int i = 0; i < Objects.Count; i++)
            {
                GH_DocumentObject obj = Objects[i];
                GH_IWriter chunk = root.CreateChunk("Object", i);
                chunk.SetString("ComponentGuid", obj.ComponentGuid.ToString());
                chunk.SetString("InstanceGuid", obj.InstanceGuid.ToString());
                if (obj is GH_Component component)
                {
                    chunk.SetDouble("PivotX", component.Attributes.Pivot.X);
                    chunk.SetDouble("PivotY", component.Attributes.Pivot.Y);
                }
                obj.Write(chunk.CreateChunk("Container"));
                List<IGH_Param> inputs = obj.InputParams.ToList();
                chunk.SetInt32("InputCount", inputs.Count);
                for (int j = 0; j < inputs.Count; j++)
                {
                    GH_IWriter input = chunk.CreateChunk("Input", j);
                    List<IGH_Goo> data = ((GH_Param)inputs[j]).PersistentData;
                    input.SetInt32("DataCount", data.Count);
                    for (int k = 0; k < data.Count; k++)
                    {
                        GH_IWriter item = input.CreateChunk("Data", k);
                        item.SetString("Type", data[k].GetType().FullName);
                        data[k].Write(item);
                    }
                    input.SetInt32("SourceCount", inputs[j].Sources.Count);
                    for (int k = 0; k < inputs[j].Sources.Count; k++)
                    {
                        GH_DocumentObject owner = OwnerOf(inputs[j].Sources[k]);
                        input.SetString("Source", k, owner.InstanceGuid + "|" + owner.OutputParams.ToList().IndexOf(inputs[j].Sources[k]));
                    }
                }
            }
            root.ToXml().Save(path);
        }

        /// <summary>Reads a document written by SaveAs: objects recreated by ComponentGuid through the component server, their Read called, then data and wires restored.</summary>
        public static GH_Document Open(string path)
        {
            GH_Chunk root = GH_Chunk.FromXml(XElement.Load(path));
            GH_Document doc = new GH_Document();
            int count = root.GetInt32("ObjectCount");
            for (int i = 0; i < count; i++)
            {
                GH_IReader chunk = root.FindChunk("Object", i);
                Guid id = new Guid(chunk.GetString("ComponentGuid"));
                GH_DocumentObject obj = Instances.ComponentServer.EmitObject(id);
                if (obj == null)
                    throw new InvalidOperationException("No component with id " + id + " is loaded");
                obj.InstanceGuid = new Guid(chunk.GetString("InstanceGuid"));
                if (obj is GH_Component component && chunk.ItemExists("PivotX"))
                    component.Attributes.Pivot = new PointF((float)chunk.GetDouble("PivotX"), (float)chunk.GetDouble("PivotY"));
                doc.AddObject(obj);
                obj.Read(chunk.FindChunk("Container"));
            }
            Dictionary<Guid, GH_DocumentObject> byId = doc.Objects.ToDictionary(o => o.InstanceGuid);
            for (int i = 0; i < count; i++)
            {
                GH_IReader chunk = root.FindChunk("Object", i);
                List<IGH_Param> inputs = doc.Objects[i].InputParams.ToList();
                for (int j = 0; j < Math.Min(inputs.Count, chunk.GetInt32("InputCount")); j++)
                {
                    GH_IReader input = chunk.FindChunk("Input", j);
                    GH_Param param = (GH_Param)inputs[j];
                    param.PersistentData.Clear();
                    for (int k = 0; k < input.GetInt32("DataCount"); k++)
                    {
                        GH_IReader item = input.FindChunk("Data", k);
                        string typeName = item.GetString("Type");
                        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                        IGH_Goo goo = (IGH_Goo)Activator.CreateInstance(type);
                        goo.Read(item);
                        param.PersistentData.Add(goo);
                    }
                    param.Sources.Clear();
                    for (int k = 0; k < input.GetInt32("SourceCount"); k++)
                    {
                        string[] source = input.GetString("Source", k).Split('|');
                        param.AddSource(byId[new Guid(source[0])].OutputParams.ElementAt(int.Parse(source[1])));
                    }
                }
            }
            return doc;
        }
    }
}
