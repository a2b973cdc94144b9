/*
 * Drives the results-visualisation components and the construction parameter through a Grasshopper
 * document. Helpers build geometry and constructions with preset results, add and solve a
 * component, read its first output, and collect what the document draws into a display pipeline.
 * Canvas clicks at computed offsets open drop-downs and pick entries. The tests then check
 * outputs, shaded colours, text tags and baked objects. Two tests save a document to a temporary
 * file, reopen and solve it, and compare values through AssertAlike, a reflective walk over public
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using SeltaDex.Deprecated;
using SeltaDex.GUI;
using SeltaDex.HelperLibraries;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>Visualize Results on constructions with results (set here as Run LCA sets them), and LCA objects in a saved definition.</summary>
    public class VisualizeTests
    {
        public VisualizeTests()
        {
            PluginHost.Load();
        }

        /// <summary>
        /// An axis-aligned unit cube shifted along x by x, with quad faces indexing its eight
        /// corners (bottom 0-3, top 4-7). Box(0) spans x 0 to 1 and Box(2) spans 2 to 3, so they
        /// never overlap.
        /// </summary>
        private static Brep Box(double x) => new Brep(
            new[] { new Point3d(x, 0, 0), new Point3d(x + 1, 0, 0), new Point3d(x + 1, 1, 0), new Point3d(x, 1, 0), new Point3d(x, 0, 1), new Point3d(x + 1, 0, 1), new Point3d(x + 1, 1, 1), new Point3d(x, 1, 1) },
            new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } });

        /// <summary>
        /// A four-face tetrahedron mesh, used where a result must be drawn as a mesh (a MeshShaded
        /// record) rather than a Brep.
        /// </summary>
        private static Mesh Tetra() => new Mesh
        {
            Vertices = { new Point3f(0, 0, 0), new Point3f(1, 0, 0), new Point3f(0, 1, 0), new Point3f(0, 0, 1) },
            Faces = { new MeshFace(0, 2, 1), new MeshFace(0, 1, 3), new MeshFace(1, 2, 3), new MeshFace(0, 3, 2) }
        };

        /// <summary>
        /// Builds a one-material construction from the profile at index profile, with results
        /// preset as Run LCA would set them. ResultByVolume is half of result, and Comment carries
        /// it: result 100 gives Comment "c100" and ResultByVolume 50. Geometry may be null to model
        /// a construction with nothing to draw.
        /// </summary>
        private static Construction Result(int profile, GeometryBase geometry, string cls, double result)
        {
            Material material = new Material(ResourceCollection.Resources[profile]) { GeometryBase = geometry, Quantity = 1, Units = "m3", UnitTypes = UnitTypes.SI };
            return new Construction(new List<Material> { material }) { Class = cls, Comment = "c" + result, Status = "OK", ResultAbsolute = result, ResultByVolume = result / 2, ResultShare = 0.25, IntensityQuintile = 2, AbsoluteShareQuintile = 3 };
        }

        private static void Solved(GH_Document doc, GH_Component component)
        {
            // The component must be in the document before NewSolution(true), or the solution
            // would not reach it and its outputs would stay empty.
            doc.AddObject(component);
            doc.NewSolution(true);
        }

        /// <summary>
        /// Flattens every branch of the first output and unwraps each item to a Construction. The
        /// cast throws if an item holds another type.
        /// </summary>
        private static List<Construction> Output(GH_Component component) =>
            component.Params.Output[0].VolatileData.AllData(true).Select(g => (Construction)g.ScriptVariable()).ToList();

        private static List<DisplayRecord> Draw(GH_Document doc)
        {
            // A fresh pipeline for each call, so the records show only the current state and not
            // earlier draws.
            DisplayPipeline display = new DisplayPipeline();
            doc.DrawPreview(display);
            return display.Records;
        }

        [Fact]
        public void Visualize_colours_by_the_scheme_filters_by_class_with_a_click_and_bakes()
        {
            // Results 100, 300 and 200. The lowest (first) maps to green, the highest (second) to
            // red, and 200, halfway between, to yellow.
            Construction[] cons = { Result(0, Box(0), "EXTERNAL WALL", 100), Result(1, Box(2), "FLOOR", 300), Result(2, Tetra(), "EXTERNAL WALL", 200) };
            GH_Document doc = new GH_Document();
            Component_VisualizeResults_GUI visualize = new Component_VisualizeResults_GUI();
            visualize.Params.Input[0].SetPersistentData(cons);
            Solved(doc, visualize);
            GH_Canvas canvas = new GH_Canvas(1200, 1000) { Document = doc };
            canvas.Render();

            // green lowest, red highest, the gradient between
            Assert.Equal(cons.Select(c => c.Id), Output(visualize).Select(c => c.Id));
            List<DisplayRecord> shaded = Draw(doc).Where(r => r.Kind.EndsWith("Shaded")).ToList();
            Assert.Equal(new[] { "BrepShaded", "BrepShaded", "MeshShaded" }, shaded.Select(r => r.Kind));
            Assert.Equal(new[] { Color.FromArgb(0, 128, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 255, 0) }, shaded.Select(r => r.Color));
            Assert.Same(cons[2].GeometryBase, shaded[2].Geometry);

            // the Class tag button: each construction's class at its geometry
            RectangleF tags = visualize.ActiveUnit.Menus[0].CanvasBounds;
            // Rows start at Y+60, 2*20 skips two 20 px rows and +10 lands mid-row on the third
            // one, here the Class tag button.
            canvas.MouseDown(new PointF(tags.X + 20, tags.Y + 60 + 2 * 20 + 10));
            Assert.Equal(new[] { "EXTERNAL WALL", "FLOOR", "EXTERNAL WALL" }, Draw(doc).Where(r => r.Kind == "Text").Select(r => r.Text));

            // the class drop-down, then "FLOOR" (ALL, EXTERNAL WALL, FLOOR): only the floor is shown and output
            RectangleF filter = visualize.ActiveUnit.Menus[1].CanvasBounds;
            // Y+50 hits the drop-down itself and opens its window. The next click, Y+110, picks
            // the third entry, FLOOR.
            canvas.MouseDown(new PointF(filter.X + 20, filter.Y + 50));
            canvas.MouseDown(new PointF(filter.X + 20, filter.Y + 60 + 2 * 20 + 10));
            Assert.Equal(new[] { cons[1].Id }, Output(visualize).Select(c => c.Id));
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0) }, Draw(doc).Where(r => r.Kind.EndsWith("Shaded")).Select(r => r.Color));
            Assert.Equal(new[] { "FLOOR" }, Draw(doc).Where(r => r.Kind == "Text").Select(r => r.Text));

            // then "EXTERNAL WALL"
            canvas.MouseDown(new PointF(filter.X + 20, filter.Y + 50));
            // Y+90 is the middle of the second entry, EXTERNAL WALL, which matches two
            // constructions, so both come out in input order.
            canvas.MouseDown(new PointF(filter.X + 20, filter.Y + 60 + 20 + 10));
            Assert.Equal(new[] { cons[0].Id, cons[2].Id }, Output(visualize).Select(c => c.Id));

            // bake: every geometry, in its colour (grey when filtered out)
            Rhino.RhinoDoc rhino = new Rhino.RhinoDoc();
            List<Guid> ids = new List<Guid>();
            // With null attributes, each object's colour comes from the component. ids receives
            // one Guid per baked object, in the same order as the document's objects.
            visualize.BakeGeometry(rhino, null, ids);
            Assert.Equal(rhino.Objects.Select(o => o.Id), ids);
            Assert.Equal(cons.Select(c => c.GeometryBase), rhino.Objects.Select(o => o.Geometry));
            Assert.Equal(new[] { Color.FromArgb(0, 128, 0), Color.DimGray, Color.FromArgb(255, 255, 0) }, rhino.Objects.Select(o => o.Attributes.ObjectColor));

            // the low bound slider at 50 %: the lowest value takes the middle colour
            RectangleF colours = visualize.ActiveUnit.Menus[2].CanvasBounds;
            // X+8+(Width-16)/2 is the midpoint of the slider track inside 8 px margins. With the
            // low bound at 50 %, the value 100 falls at the middle of the gradient and turns
            // yellow.
            canvas.MouseDown(new PointF(colours.X + 8 + (colours.Width - 16) / 2, colours.Y + 50));
            Assert.Equal(Color.FromArgb(255, 255, 0), Draw(doc).First(r => r.Kind == "BrepShaded").Color);
        }

        [Fact]
        public void Visualize_takes_the_colour_input_and_the_older_version_colours_the_same_way()
        {
            // With the input gradient blue, white, black, results 100, 300 and 200 map to blue,
            // black and white. The lowest takes the first colour, the highest the last, and the
            // midpoint the middle one.
            Construction[] cons = { Result(0, Box(0), "A", 100), Result(1, Box(2), "B", 300), Result(2, Box(4), "C", 200) };
            Color[] input = { Color.Blue, Color.White, Color.Black };
            GH_Document doc = new GH_Document();
            Component_VisualizeResults_GUI visualize = new Component_VisualizeResults_GUI();
            visualize.Params.Input[0].SetPersistentData(cons);
            visualize.Params.Input[1].SetPersistentData(input.Cast<object>().ToArray());
            Solved(doc, visualize);
            List<Color> colours = Draw(doc).Where(r => r.Kind == "BrepShaded").Select(r => r.Color).ToList();
            Assert.Equal(new[] { Color.FromArgb(0, 0, 255), Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255) }, colours);

            GH_Document older = new GH_Document();
            Component_VisualizeResults_GUI_OBSOLETE obsolete = new Component_VisualizeResults_GUI_OBSOLETE();
            obsolete.Params.Input[0].SetPersistentData(cons);
            obsolete.Params.Input[1].SetPersistentData(input.Cast<object>().ToArray());
            Solved(older, obsolete);
            // The older component must give the same outputs in the same order, and the same
            // colours in its own document.
            Assert.Equal(cons.Select(c => c.Id), Output(obsolete).Select(c => c.Id));
            Assert.Equal(colours, Draw(older).Where(r => r.Kind == "BrepShaded").Select(r => r.Color));
        }

        [Fact]
        public void Visualize_and_its_older_version_leave_out_constructions_without_geometry()
        {
            // The two constructions without geometry hold the highest (500) and lowest (50)
            // results. The expected green and red for 100 and 300 show that they are dropped
            // before the colour range is taken.
            Construction[] cons = { Result(0, null, "FLOOR", 500), Result(0, Box(0), "EXTERNAL WALL", 100), Result(1, Box(2), "FLOOR", 300), Result(2, null, "ROOF", 50) };
            GH_Document doc = new GH_Document(), older = new GH_Document();
            Component_VisualizeResults_GUI visualize = new Component_VisualizeResults_GUI();
            Component_VisualizeResults_GUI_OBSOLETE obsolete = new Component_VisualizeResults_GUI_OBSOLETE();
            visualize.Params.Input[0].SetPersistentData(cons);
            obsolete.Params.Input[0].SetPersistentData(cons);
            Solved(doc, visualize);
            Solved(older, obsolete);

            Color[] colours = { Color.FromArgb(0, 128, 0), Color.FromArgb(255, 0, 0) };
            Assert.Equal(new[] { cons[1].Id, cons[2].Id }, Output(visualize).Select(c => c.Id));
            Assert.Equal(colours, Draw(doc).Where(r => r.Kind == "BrepShaded").Select(r => r.Color));
            Assert.Equal(new[] { cons[1].Id, cons[2].Id }, Output(obsolete).Select(c => c.Id));
            Assert.Equal(colours, Draw(older).Where(r => r.Kind == "BrepShaded").Select(r => r.Color));

            // the material filter, then the class filter: the floor's geometry in its colour
            GH_Canvas canvas = new GH_Canvas(1200, 1000) { Document = doc };
            canvas.Render();
            // Fetches the private drop-down fields by reflection and hands each, with its entry
            // text, to JobTests.Pick. The filters go by cons[2]'s material, then by class FLOOR,
            // and only cons[2] passes both.
            foreach (var (drop, entry) in new[] { ("_dropDown_material", cons[2].Elements[0].Resource.FullName), ("_dropDown_class", "FLOOR") })
                JobTests.Pick(canvas, (MenuDropDown)typeof(Component_VisualizeResults_GUI).GetField(drop, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(visualize), entry);
            Assert.Equal(new[] { cons[2].Id }, Output(visualize).Select(c => c.Id));
            // The floor keeps the red it had unfiltered.
            Assert.Equal(new[] { colours[1] }, Draw(doc).Where(r => r.Kind == "BrepShaded").Select(r => r.Color));
        }

        // Every public property alike, in depth
        private static void AssertAlike(object expected, object actual, string path = "")
        {
            // Leaves (null, strings, primitives, Guid, enums) compare with Equals, so a null on
            // one side against a value on the other fails here. Strings are tested before
            // IEnumerable, or they would be walked char by char. Other objects must have exactly
            // the same type. Sequences then compare item by item, and anything else property by
            // property, skipping indexers. path builds a trail such as ".Elements[0].Quantity" for
            // the failure message.
            if (expected == null || actual == null || expected is string || expected.GetType().IsPrimitive || expected is Guid || expected is Enum)
            {
                Assert.True(Equals(expected, actual), path + ": " + expected + " <> " + actual);
                return;
            }
            Assert.Equal(expected.GetType(), actual.GetType());
            if (expected is IEnumerable list)
            {
                object[] a = list.Cast<object>().ToArray(), b = ((IEnumerable)actual).Cast<object>().ToArray();
                Assert.Equal(a.Length, b.Length);
                for (int i = 0; i < a.Length; i++)
                    AssertAlike(a[i], b[i], path + "[" + i + "]");
                return;
            }
            foreach (var property in expected.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                AssertAlike(property.GetValue(expected), property.GetValue(actual), path + "." + property.Name);
        }

        private static GH_Document Reopened(GH_Document doc)
        {
            // A unique temporary name keeps concurrent runs apart; the .ghx extension selects
            // Grasshopper's XML format.
            string path = Path.Combine(Path.GetTempPath(), "visualize_" + Guid.NewGuid() + ".ghx");
            doc.SaveAs(path);
            GH_Document reopened = GH_Document.Open(path);
            File.Delete(path);
            // Solving recomputes every output from what the file restored.
            reopened.NewSolution(true);
            return reopened;
        }

        [Fact]
        public void A_construction_written_and_read_back_equals_the_original()
        {
            Construction construction = Result(3, Tetra(), "FLOOR", 42);
            Param_SeltaDex_GUI param = new Param_SeltaDex_GUI();
            param.SetPersistentData(construction);
            GH_Document doc = new GH_Document();
            doc.AddObject(param);

            // The parameter is only added, never solved, so its persistent data is what gets
            // written. The read value is unwrapped from the single item after reopening.
            Construction read = (Construction)((GH_SeltaDex)Reopened(doc).Objects.OfType<Param_SeltaDex_GUI>().Single().VolatileData.AllData(true).Single()).Value;
            // A different instance shows the value was rebuilt from the file rather than shared.
            Assert.NotSame(construction, read);
            AssertAlike(construction, read);
        }

        [Fact]
        public void A_reopened_definition_gives_the_same_profile_material_and_construction()
        {
            GH_Document doc = new GH_Document();
            Component_SelectLCAProfile_GUI select = new Component_SelectLCAProfile_GUI();
            Component_DefineMaterialSwitcher_GUI define = new Component_DefineMaterialSwitcher_GUI();
            Component_CreateConstruction_GUI create = new Component_CreateConstruction_GUI();
            Solved(doc, select);
            // Imperial is set before wiring so that the saved definition must carry a non-default
            // unit.
            define.SwitchUnit("Imperial");
            define.Params.Input[0].AddSource(select.Params.Output[0]);
            define.Params.Input[1].SetPersistentData(Box(0));
            Solved(doc, define);
            create.Params.Input[0].AddSource(define.Params.Output[0]);
            Solved(doc, create);
            GH_Canvas canvas = new GH_Canvas(1200, 1000) { Document = doc };
            canvas.Render();

            // the third profile of the drop-down, the second class
            RectangleF profiles = select.ActiveUnit.Menus[0].CanvasBounds;
            // Y+50 opens the profile drop-down; Y+110 picks its third entry, index 2.
            canvas.MouseDown(new PointF(profiles.X + 20, profiles.Y + 50));
            canvas.MouseDown(new PointF(profiles.X + 20, profiles.Y + 60 + 2 * 20 + 10));
            RectangleF classes = create.ActiveUnit.Menus[0].CanvasBounds;
            // The class menu has no label row, so its drop-down sits at Y+30 and its entries start
            // at Y+40. Y+70 is therefore the middle of the second entry.
            canvas.MouseDown(new PointF(classes.X + 20, classes.Y + 30));
            canvas.MouseDown(new PointF(classes.X + 20, classes.Y + 40 + 20 + 10));

            GH_Component[] before = { select, define, create };
            object[] outputs = before.Select(c => ((GH_SeltaDex)c.Params.Output[0].VolatileData.AllData(true).Single()).Value).ToArray();
            // Index 2 of the unfiltered list is the profile the third entry stands for.
            Assert.Equal(Component_LCAProfile.FilterResources("ALL", "ALL", "ALL", "ALL", "ALL")[2].Id, ((LCAProfile)outputs[0]).Id);
            Assert.Equal(ResourceCollection.Classes[1], ((Construction)outputs[2]).Class);

            GH_Document reopened = Reopened(doc);
            // Relies on the reopened objects keeping the order they were added in: select, define,
            // create.
            object[] again = reopened.Objects.Select(c => ((GH_SeltaDex)((GH_Component)c).Params.Output[0].VolatileData.AllData(true).Single()).Value).ToArray();
            AssertAlike(outputs[0], again[0]);
            AssertAlike(outputs[1], again[1]);
            Construction was = (Construction)outputs[2], now = (Construction)again[2];
            // The construction is compared only by class and elements, not by every property.
            Assert.Equal(was.Class, now.Class);
            AssertAlike(was.Elements, now.Elements);
            Assert.Equal("Imperial", ((Component_DefineMaterialSwitcher_GUI)reopened.Objects[1]).ActiveUnit.Name);
        }
    }
}
