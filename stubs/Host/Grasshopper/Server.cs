// Stand-in for Grasshopper: Grasshopper.Instances, the component server that loads .gha libraries, and the help-page formatter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        private static GH_Canvas m_canvas;

        /// <summary>The canvas of the (always open) Grasshopper window.</summary>
        public static GH_Canvas ActiveCanvas
        {
            // Creates a canvas on first read, so this getter never gives null unless null is
            // assigned, whereas in Grasshopper it is null while no canvas is open.
            get { return m_canvas ?? (m_canvas = new GH_Canvas()); }
            set { m_canvas = value; }
        }

        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}

namespace Grasshopper.Kernel
{
    public class GH_ObjectProxy
    {
        internal GH_ObjectProxy(GH_DocumentObject obj)
        {
            Guid = obj.ComponentGuid;
            Type = obj.GetType();
            Name = obj.Name;
            Exposure = obj.Exposure;
        }

        public Guid Guid { get; }
        public Type Type { get; }
        public string Name { get; }
        public GH_Exposure Exposure { get; }
    }

    public class GH_ComponentServer
    {
        private readonly List<GH_AssemblyInfo> m_libraries = new List<GH_AssemblyInfo>();
        private readonly List<string> m_folders = new List<string>();

        internal GH_ComponentServer()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromLibraryFolders;
        }

        /// <summary>A loaded library's dependencies are looked up beside it.</summary>
        private Assembly ResolveFromLibraryFolders(object sender, ResolveEventArgs args)
        {
            string file = new AssemblyName(args.Name).Name + ".dll";
            return m_folders.Select(folder => Path.Combine(folder, file)).Where(File.Exists).Select(Assembly.LoadFrom).FirstOrDefault();
        }

        public List<GH_ObjectProxy> ObjectProxies { get; } = new List<GH_ObjectProxy>();

        /// <summary>Loads a .gha by path: its GH_AssemblyInfo (Location set) and a proxy of every public component and param it holds.</summary>
        public GH_AssemblyInfo LoadAssembly(string path)
        {
            string location = Path.GetFullPath(path);
            GH_AssemblyInfo loaded = m_libraries.FirstOrDefault(l => string.Equals(l.Location, location, StringComparison.OrdinalIgnoreCase));
            if (loaded != null) return loaded;

            m_folders.Add(Path.GetDirectoryName(location));
            Type[] types = Assembly.LoadFrom(location).GetTypes().Where(t => t.IsPublic && !t.IsAbstract).ToArray();
            Type infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            if (infoType == null)
                throw new InvalidOperationException(path + " holds no GH_AssemblyInfo");
            GH_AssemblyInfo info = (GH_AssemblyInfo)Activator.CreateInstance(infoType);
            loaded = m_libraries.FirstOrDefault(l => l.Id == info.Id);
            if (loaded != null) return loaded;
            info.Location = location;
            m_libraries.Add(info);

            foreach (Type type in types.Where(t => typeof(GH_DocumentObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                try
                {
                    ObjectProxies.Add(new GH_ObjectProxy((GH_DocumentObject)Activator.CreateInstance(type)));
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
            return info;
        }

        public GH_AssemblyInfo FindAssembly(Guid id) => m_libraries.FirstOrDefault(l => l.Id == id);

        /// <summary>A new instance of the component or param (the plug-ins' or the host's own) with this ComponentGuid, or null.</summary>
        public GH_DocumentObject EmitObject(Guid id)
        {
            Type type = ObjectProxies.Where(p => p.Guid == id).Select(p => p.Type).FirstOrDefault();
            if (type != null)
                return (GH_DocumentObject)Activator.CreateInstance(type);
            return typeof(GH_Param).Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Param).IsAssignableFrom(t))
                .Select(t => (GH_DocumentObject)Activator.CreateInstance(t)).FirstOrDefault(o => o.ComponentGuid == id);
        }
    }
}

namespace Grasshopper.GUI.HTML
{
    /// <summary>Builds the help page of a component or param.</summary>
    public class GH_HtmlFormatter
    {
        private readonly IGH_InstanceDescription m_owner;

        public GH_HtmlFormatter(IGH_InstanceDescription owner)
        {
            m_owner = owner;
            Title = owner.Name;
            Description = WebUtility.HtmlEncode(owner.Description);
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string WebPageURI { get; set; }

        public string HtmlFormat()
        {
            string link = string.IsNullOrEmpty(WebPageURI) ? "" : "<p><a href=\"" + WebUtility.HtmlEncode(WebPageURI) + "\">" + WebUtility.HtmlEncode(WebPageURI) + "</a></p>";
            return "<html><head><title>" + WebUtility.HtmlEncode(Title) + "</title></head><body><h1>" + WebUtility.HtmlEncode(Title) + "</h1>"
                + "<p><i>" + WebUtility.HtmlEncode(m_owner.Category + " / " + m_owner.SubCategory) + "</i></p>" + Description + link + "</body></html>";
        }
    }
}
