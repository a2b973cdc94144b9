/*
 * Runs the SeltaDex components without Rhino. It loads the built plug-in, places six components by
 * name in a new document, wires them into a chain from profile selection to result display, and
 * fills their free inputs from the command line. Two solutions follow: the first with the Run LCA
 * login input on, the second with login off and the run input on. It then prints each component's
 * messages and outputs, the preview's draw records and the number of baked objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SeltaDex.Example
{
    /// <summary>
    /// Does Grasshopper's part: loads SeltaDex.gha into the host, places and wires the components,
    /// gives them input, solves and prints each component's outputs and messages.
    /// Usage: Example.exe [search text] [box size x,y,z in m] [class]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string search = args.Length > 0 ? args[0] : "concrete";
            // The size is split on commas before parsing, so "2,3,4" gives 2, 3 and 4. A
            // non-number throws FormatException here, and fewer than three numbers throw at the
            // Box call.
            double[] size = (args.Length > 1 ? args[1] : "2,3,4").Split(',').Select(double.Parse).ToArray();
            string cls = args.Length > 2 ? args[2] : "EXTERNAL WALL";

            string here = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            // The plug-in path is four folders up from this program's own folder, so moving the
            // executable out of its build output breaks the load.
            Instances.ComponentServer.LoadAssembly(Path.GetFullPath(Path.Combine(here, "..", "..", "..", "..", "001_SeltaDex", "bin", "Debug", "net48", "SeltaDex.gha")));

            GH_Document doc = new GH_Document();
            GH_Component select = Place(doc, "Select LCA Profile");
            GH_Component material = Place(doc, "Define Material");
            GH_Component construction = Place(doc, "Create Construction");
            GH_Component analyze = Place(doc, "Analyze LCA");
            GH_Component run = Place(doc, "Run LCA");
            GH_Component visualize = Place(doc, "Visualize Results");

            // Input indices follow each component's registration order; for example, the class
            // string goes to Create Construction's fourth input (index 3).
            select.Params.Input[0].SetPersistentData(search);
            material.Params.Input[0].AddSource(select.Params.Output[0]);
            material.Params.Input[1].SetPersistentData(Box(size[0], size[1], size[2]));
            construction.Params.Input[0].AddSource(material.Params.Output[0]);
            construction.Params.Input[3].SetPersistentData(cls);
            analyze.Params.Input[0].AddSource(run.Params.Output[0]);
            run.Params.Input[0].AddSource(construction.Params.Output[0]);
            visualize.Params.Input[0].AddSource(run.Params.Output[0]);

            // Log in (the login dialog reads the user name and password from standard input), then run
            run.Params.Input[2].SetPersistentData(true);
            doc.NewSolution(true);
            // The second solution sees login off and run on, and printing comes after it, so the
            // outputs and messages shown are those left after that solution.
            run.Params.Input[2].SetPersistentData(false);
            run.Params.Input[1].SetPersistentData(true);
            doc.NewSolution(true);

            foreach (GH_Component component in new[] { select, material, construction, analyze, run, visualize })
            {
                Print(component);
            }

            Rhino.Display.DisplayPipeline display = new Rhino.Display.DisplayPipeline();
            doc.DrawPreview(display);
            foreach (var record in display.Records)
            {
                Console.WriteLine("visualized: " + record.Kind + " in colour " + record.Color.Name + (record.Text == null ? "" : " " + record.Text));
            }

            Rhino.RhinoDoc rhinoDoc = new Rhino.RhinoDoc();
            List<Guid> ids = new List<Guid>();
            // The printed count is how many ids the component's bake added to the list.
            visualize.BakeGeometry(rhinoDoc, null, ids);
            Console.WriteLine("baked objects: " + ids.Count);
        }

        private static GH_Component Place(GH_Document doc, string name)
        {
            // First throws InvalidOperationException when no non-hidden proxy has exactly this
            // name, and the cast below throws if the match is not a component.
            var proxy = Instances.ComponentServer.ObjectProxies.First(p => p.Name == name && p.Exposure != GH_Exposure.hidden);
            GH_Component component = (GH_Component)Instances.ComponentServer.EmitObject(proxy.Guid);
            doc.AddObject(component);
            return component;
        }

        private static Brep Box(double x, double y, double z)
        {
            Point3d[] corners =
            {
                new Point3d(0, 0, 0), new Point3d(x, 0, 0), new Point3d(x, y, 0), new Point3d(0, y, 0),
                new Point3d(0, 0, z), new Point3d(x, 0, z), new Point3d(x, y, z), new Point3d(0, y, z)
            };
            // Each face lists its corners so that its right-hand-rule normal points outward. For
            // example, the bottom face 0,3,2,1 runs along +y and then +x, which gives -z, while
            // the top face 4,5,6,7 faces +z.
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            return new Brep(corners, faces);
        }

        private static void Print(GH_Component component)
        {
            Console.WriteLine("== " + component.Name);
            // Levels come in enum order, Blank first and Error last.
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            {
                foreach (string message in component.RuntimeMessages(level))
                {
                    Console.WriteLine("  " + level + ": " + message);
                }
            }
            foreach (IGH_Param output in component.Params.Output)
            {
                // AllData(false) keeps null items, which print as "-". Line breaks inside a value
                // become "; " so that each output stays on one line.
                Console.WriteLine("  " + output.Name + ": " + string.Join(" | ", output.VolatileData.AllData(false).Select(g => g == null ? "-" : g.ToString().Replace("\n", "; "))));
            }
        }
    }
}
