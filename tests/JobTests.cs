/*
 * Drives the plug-in's Grasshopper components without a user: the constructor loads the plug-in
 * host and gives a fresh document its own canvas, and each test places components by GUID, wires
 * outputs to inputs or sets persistent data, and then solves. Solve also renders the canvas, and
 * Pick and the other clicks aim at widgets through their CanvasBounds, so a menu choice is made
 * with mouse-down events as a user would make it. Private widgets are reached by reflection
 * through Field, and outputs are read as flattened plain values through Out. Expected lists come
 * from Component_LCAProfile.FilterResources and ResourceCollection, so the assertions follow
 * whatever the installed profile database holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SeltaDex.HelperLibraries;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>
    /// Select LCA Profile, Define Material, Create Construction and Analyze LCA as a Grasshopper user works them:
    /// components placed and wired in a document, input given, menus clicked on the canvas, outputs read.
    /// In the server's collection: the profiles come from the database file in Appdata that a plug-in test reinstalls.
    /// </summary>
    [Collection("Server")]
    public class JobTests
    {
        /// <summary>
        /// The GUIDs that Place emits; DefineOld is placed next to Define where the older version
        /// is tested.
        /// </summary>
        private const string Select = "fee28a15-a850-470c-8a57-48c852413950", Define = "4b782477-3c3e-451f-ab12-278f18d6080e",
            DefineOld = "eb05852d-ea76-41cd-9fbb-80c026a0f510", Create = "fadf4851-2800-4e43-bd96-b2a3d399e63b", Analyze = "9d19394d-c81e-4dd9-a47f-3d56352bdf6c";

        private readonly GH_Document doc = new GH_Document();
        private readonly GH_Canvas canvas;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty document on
        /// its own 2400 × 2400 canvas.
        /// </summary>
        public JobTests()
        {
            PluginHost.Load();
            canvas = new GH_Canvas(2400, 2400) { Document = doc };
        }

        /// <summary>
        /// EmitObject gives a new instance of the registered object; the cast throws for a GUID
        /// that is not a component, and the component is added to the document with nothing wired.
        /// </summary>
        private GH_Component Place(string guid)
        {
            GH_Component component = (GH_Component)Instances.ComponentServer.EmitObject(new Guid(guid));
            doc.AddObject(component);
            return component;
        }

        /// <summary>
        /// NewSolution(true) expires every object before solving, and the canvas is rendered before
        /// any click reads a widget's bounds.
        /// </summary>
        private void Solve()
        {
            doc.NewSolution(true);
            canvas.Render();
        }

        /// <summary>
        /// AllData(true) flattens all branches and skips nulls; ScriptVariable unwraps each goo to
        /// its plain value, such as a double or an LCAProfile.
        /// </summary>
        private static List<object> Out(GH_Component component, int index = 0) =>
            component.Params.Output[index].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();

        /// <summary>
        /// With these flags GetField finds only fields declared on the runtime type itself, not
        /// private fields of its base classes; a wrong name gives null, and GetValue then throws.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        // A click opens the drop-down, a second one picks the entry's row in the window under it
        private void Pick(MenuDropDown drop, string name) => Pick(canvas, drop, name);

        internal static void Pick(GH_Canvas canvas, MenuDropDown drop, string name)
        {
            // first is the index of the top visible entry: the current value, kept between 0 and
            // the count minus the visible rows. With 30 entries, 10 of them visible and a value of
            // 25, first is 20, and entry 23 is clicked at Bottom + 20 × 3 + 10, the middle of the
            // fourth 20-unit row; with only 4 entries, first is always 0.
            int first = Math.Max(0, Math.Min(drop.Value, drop.Items.Count - Math.Min(drop.VisibleItemCount, drop.Items.Count)));
            RectangleF box = drop.CanvasBounds;
            // The first click, 20 and 10 units into the drop-down's box, opens it.
            canvas.MouseDown(new PointF(box.X + 20, box.Y + 10));
            canvas.MouseDown(new PointF(box.X + 20, box.Bottom + 20 * (drop.Items.FindIndex(x => x.name == name) - first) + 10));
        }

        // A box of the given size as a closed mesh, or its bottom face alone as an open one
        private static Mesh Box(double x, double y, double z, bool closed = true)
        {
            // Vertices 0 to 3 are the bottom and 4 to 7 the top, and each face is wound so its
            // normal points out of the box. For Box(2, 3, 4) the closed mesh has area 2 × (6 + 8 +
            // 12) = 52 and volume 24, while the open one is only the 2 × 3 bottom, with area 6.
            Mesh mesh = new Mesh();
            mesh.Vertices = new[] { new Point3d(0, 0, 0), new Point3d(x, 0, 0), new Point3d(x, y, 0), new Point3d(0, y, 0), new Point3d(0, 0, z), new Point3d(x, 0, z), new Point3d(x, y, z), new Point3d(0, y, z) }
                .Select(p => new Point3f((float)p.X, (float)p.Y, (float)p.Z)).ToList();
            mesh.Faces = new[] { new MeshFace(0, 3, 2, 1), new MeshFace(4, 5, 6, 7), new MeshFace(0, 1, 5, 4), new MeshFace(1, 2, 6, 5), new MeshFace(2, 3, 7, 6), new MeshFace(3, 0, 4, 7) }
                .Take(closed ? 6 : 1).ToList();
            return mesh;
        }

        [Fact]
        public void SelectLCAProfile_fills_its_filters_narrows_by_clicks_and_search_and_outputs_the_clicked_profile()
        {
            GH_Component select = Place(Select);
            Solve();
            // _lcaDrop0 is the list of profiles and _lcaDrop2 the country filter; every filter
            // from _lcaDrop1 to _lcaDrop5 starts on "ALL" at index 0.
            MenuDropDown profiles = Field<MenuDropDown>(select, "_lcaDrop0"), country = Field<MenuDropDown>(select, "_lcaDrop2");
            for (int i = 1; i <= 5; i++)
            {
                MenuDropDown filter = Field<MenuDropDown>(select, "_lcaDrop" + i);
                Assert.Equal("ALL", filter.Items[0].name);
                Assert.Equal(0, filter.Value);
            }
            // One entry for each country plus ALL; the profile list starts unfiltered, with one
            // entry per resource.
            Assert.Equal(ResourceCollection.Countries.Count + 1, country.Items.Count);
            Assert.Equal(ResourceCollection.Resources.Count, profiles.Items.Count);

            // a country clicked, then search text: the list narrows; a profile clicked is the output
            Pick(country, "Finland");
            // No Solve comes in between: the click alone is expected to narrow the profile list.
            Assert.All(profiles.Items, x => Assert.Equal("FI", ResourceCollection.Resources.Single(p => p.Id == x.id).Country));
            select.Params.Input[0].SetPersistentData("concrete");
            Solve();
            List<LCAProfile> expected = Component_LCAProfile.FilterResources("ALL", "FI", "ALL", "ALL", "ALL", "concrete");
            Assert.Equal(expected.Select(p => p.Id), profiles.Items.Select(x => x.id));
            // The second entry is picked because without a pick the output is the first, as the
            // test of the older versions expects.
            Pick(profiles, expected[1].FullName);
            Assert.Equal(expected[1].Id, ((LCAProfile)Out(select).Single()).Id);

            // the choice survives save and reopen
            string path = Path.Combine(Path.GetTempPath(), "jobs_" + Guid.NewGuid() + ".ghx");
            // Saved as .ghx and opened again as a separate document with no canvas, whose only
            // object is this component.
            doc.SaveAs(path);
            GH_Document reopened = GH_Document.Open(path);
            File.Delete(path);
            reopened.NewSolution(true);
            Assert.Equal(expected[1].Id, ((LCAProfile)Out((GH_Component)reopened.Objects.Single()).Single()).Id);

            // Systems and assemblies: no concrete one, so no output; without the search text the Finnish assembly
            RectangleF check = Field<MenuCheckBox>(select, "_checkSystemsAndAssemblies").CanvasBounds;
            canvas.MouseDown(new PointF(check.X + 5, check.Y + 10));
            Assert.Empty(Out(select));
            select.Params.Input[0].SetPersistentData("");
            Solve();
            LCAProfile assembly = (LCAProfile)Out(select).Single();
            // IsMultiPart is the string "true", not a bool.
            Assert.True(assembly.IsMultiPart == "true" && assembly.Country == "FI");
        }

        [Theory]
        [InlineData("cbe0314f-1c33-4cd0-bd24-853c4f587d47")]
        [InlineData("a0c2a5e0-1ecb-422e-9ff7-941b95f3bd7b")]
        [InlineData("70f8b5b4-7109-4ad0-9166-5deb6c17af24")]
        public void Hidden_older_SelectLCAProfile_versions_select_the_same_way(string guid)
        {
            GH_Component select = Place(guid);
            // A hidden exposure keeps these older versions off the toolbar while saved documents
            // can still use them.
            Assert.Equal(GH_Exposure.hidden, select.Exposure);
            select.Params.Input[0].SetPersistentData("concrete");
            Solve();
            // Here the search text is set before the country is picked; with no profile picked,
            // the output is the first filtered profile.
            Pick(Field<MenuDropDown>(select, "_lcaDrop2"), "Finland");
            List<LCAProfile> expected = Component_LCAProfile.FilterResources("ALL", "FI", "ALL", "ALL", "ALL", "concrete");
            Assert.Equal(expected[0].Id, ((LCAProfile)Out(select).Single()).Id);

            Pick(Field<MenuDropDown>(select, "_lcaDrop0"), expected[1].FullName);
            Assert.Equal(expected[1].Id, ((LCAProfile)Out(select).Single()).Id);
        }
        [Fact]
        public void DefineMaterial_takes_the_wired_profile_its_units_and_the_quantity_of_a_mesh()
        {
            // Analyze is wired to Create, which takes DefineOld's output, so Analyze's Base
            // Geometry output can be compared with the open mesh.
            GH_Component select = Place(Select), define = Place(Define), old = Place(DefineOld), create = Place(Create), analyze = Place(Analyze);
            Mesh open = Box(2, 3, 4, false);
            select.Params.Input[0].SetPersistentData("mineral wool");
            define.Params.Input[0].AddSource(select.Params.Output[0]);
            old.Params.Input[0].AddSource(select.Params.Output[0]);
            define.Params.Input[1].SetPersistentData(Box(2, 3, 4));
            // DefineOld gets the open mesh, a 2 × 3 face of area 6; Define gets the closed box.
            old.Params.Input[1].SetPersistentData(open);
            create.Params.Input[0].AddSource(old.Params.Output[0]);
            ((GH_SwitcherComponent)analyze).EvalUnits.Units[0].Inputs[0].Parameter.AddSource(create.Params.Output[0]);
            // The older version's thickness, 0.2, in metres.
            old.Params.Input[2].SetPersistentData(0.2);
            Solve();

            // the units drop-down lists the profile's allowed units; the first, m2: the mesh's area
            MenuDropDown units = Field<MenuDropDown>(Field<List<SubComponent>>(define, "subcomponents_")[0], "_unitsDrop"), oldUnits = Field<MenuDropDown>(old, "_unitsDrop");
            LCAProfile wool = (LCAProfile)Out(select).Single();
            Assert.Equal(wool.AllowedUnits, units.Items.Select(x => x.name));
            Assert.Equal(wool.AllowedUnits, oldUnits.Items.Select(x => x.name));
            Material material = (Material)Out(define).Single();
            // With m2 first, the quantity is the closed box's area of 52.
            Assert.Equal(52, material.Quantity, 4);
            Assert.Equal(wool.Id, material.Resource.Id);

            // m3 clicked: the closed mesh's volume; the older version (metric, thickness in m): the open mesh's area x thickness
            Pick(units, "m3");
            Pick(oldUnits, "m3");
            // 24 = 2 × 3 × 4 for the closed box, and 1.2 = 6 m2 × 0.2 m for the older version.
            Assert.Equal(24, ((Material)Out(define).Single()).Quantity, 4);
            material = (Material)Out(old).Single();
            Assert.Equal(1.2, material.Quantity, 4);
            Assert.Equal("m3", material.Units);
            // Assert.Same requires the mesh object itself to be passed through, not a copy of it.
            Assert.Same(open, Out(analyze, 1).Single()); // the older version's geometry is the construction's Base Geometry
        }

        [Fact]
        public void CreateConstruction_makes_one_per_material_or_one_group_with_the_class_and_comment()
        {
            // box takes its quantity from a mesh, and given takes the explicit quantity 5 on input
            // 3.
            GH_Component select = Place(Select), box = Place(Define), given = Place(Define), create = Place(Create);
            select.Params.Input[0].SetPersistentData("mineral wool");
            box.Params.Input[0].AddSource(select.Params.Output[0]);
            given.Params.Input[0].AddSource(select.Params.Output[0]);
            box.Params.Input[1].SetPersistentData(Box(2, 3, 4));
            given.Params.Input[3].SetPersistentData(5.0);
            create.Params.Input[0].AddSource(box.Params.Output[0]);
            create.Params.Input[0].AddSource(given.Params.Output[0]);
            create.Params.Input[1].SetPersistentData("north wall");
            Solve();

            List<Construction> constructions = Out(create).Cast<Construction>().ToList();
            // Ungrouped, each material becomes a construction of its own.
            Assert.Equal(new[] { 52.0, 5.0 }, constructions.Select(c => Math.Round(c.ComponentQuantity, 4)));
            LCAProfile wool = (LCAProfile)Out(select).Single(), copied = constructions[0].Elements[0].Resource;
            // The profile's fields have to match those of the resource copied onto the
            // construction's element.
            Assert.Equal(new object[] { wool.IsMultiPart, wool.DefaultThickness_MM, wool.EnabledPurposes }, new object[] { copied.IsMultiPart, copied.DefaultThickness_MM, copied.EnabledPurposes });
            // With no class given, the first of ResourceCollection.Classes is used, and the unit
            // is m2, taken from the materials.
            Assert.All(constructions, c => Assert.True(c.Elements.Count == 1 && c.Class == ResourceCollection.Classes[0] && c.Comment == "north wall" && c.ComponentUnits == "m2"));

            // grouped, with the class clicked in the drop-down, then with the explicit class
            create.Params.Input[2].SetPersistentData(true);
            Pick(Field<MenuDropDown>(create, "_classDrop"), "SLAB");
            Construction grouped = (Construction)Out(create).Single();
            Assert.Equal(new[] { 52.0, 5.0 }, grouped.Elements.Select(m => Math.Round(m.Quantity, 4)));
            Assert.True(grouped.Class == "SLAB" && grouped.Comment == "north wall");
            // An explicit class on input 3 overrides the class chosen in the drop-down.
            create.Params.Input[3].SetPersistentData("EXTERNAL WALL");
            Solve();
            Assert.Equal("EXTERNAL WALL", ((Construction)Out(create).Single()).Class);
        }

        [Fact]
        public void AnalyzeLCA_gives_the_fields_of_a_construction_a_material_or_a_profile_by_its_unit()
        {
            GH_Component select = Place(Select), define = Place(Define), create = Place(Create), analyze = Place(Analyze);
            select.Params.Input[0].SetPersistentData("mineral wool");
            define.Params.Input[0].AddSource(select.Params.Output[0]);
            define.Params.Input[1].SetPersistentData(Box(2, 3, 4));
            create.Params.Input[0].AddSource(define.Params.Output[0]);
            create.Params.Input[1].SetPersistentData("roof");
            // Each evaluation unit has its own input: constructions, then materials, then
            // profiles.
            List<EvaluationUnit> units = ((GH_SwitcherComponent)analyze).EvalUnits.Units;
            units[0].Inputs[0].Parameter.AddSource(create.Params.Output[0]);
            units[1].Inputs[0].Parameter.AddSource(define.Params.Output[0]);
            units[2].Inputs[0].Parameter.AddSource(select.Params.Output[0]);
            Solve();

            // Constructions is the unit that is active at first.
            Assert.Equal("Constructions", ((GH_SwitcherComponent)analyze).ActiveUnit.Name);
            Assert.Equal(52, (double)Out(analyze, 2).Single(), 4);
            // Outputs 3 to 5 give the unit, the class and the comment; output 0 gives the
            // construction's material.
            Assert.Equal(new object[] { "m2", "OTHER", "roof" }, new[] { 3, 4, 5 }.Select(k => Out(analyze, k).Single()));
            Assert.IsType<Material>(Out(analyze).Single());

            // the unit menu under the component, a row per unit: Materials, then LCA Profiles
            canvas.MouseDown(new PointF(analyze.Attributes.Bounds.X + 20, analyze.Attributes.Bounds.Bottom - 30));
            // The click alone switches the active unit and its outputs.
            Assert.Equal("Materials", ((GH_SwitcherComponent)analyze).ActiveUnit.Name);
            Assert.Equal("mineral_wool_generic_fi", ((LCAProfile)Out(analyze).Single()).Id);
            // Doubles are rounded before they are compared, and other values are compared as they
            // are.
            Assert.Equal(new object[] { 52.0, "m2" }, new[] { 2, 3 }.Select(k => Out(analyze, k).Single() is double d ? Math.Round(d, 4) : Out(analyze, k).Single()));

            canvas.MouseDown(new PointF(analyze.Attributes.Bounds.X + 20, analyze.Attributes.Bounds.Bottom - 10));
            LCAProfile wool = (LCAProfile)Out(select).Single();
            Assert.Equal(wool.FullName, Out(analyze).Single());
            Assert.Equal(wool.AllowedUnits, Out(analyze, 1));
            // Outputs 2, 4, 5 and 6 are checked; output 3 is not.
            Assert.Equal(new object[] { wool.EPD_Program, "FI", "insulation", "generic" }, new[] { 2, 4, 5, 6 }.Select(k => Out(analyze, k).Single()));
        }

        [Fact]
        public void Harmless_mistakes_are_reported_and_give_no_output()
        {
            GH_Component select = Place(Select), metric = Place(Define), imperial = Place(Define), bare = Place(Define), wrong = Place(Define), mixed = Place(Create), empty = Place(Create);
            ((GH_SwitcherComponent)imperial).SwitchUnit("Imperial");
            select.Params.Input[0].SetPersistentData("mineral wool");
            foreach (GH_Component define in new[] { metric, imperial, bare })
                define.Params.Input[0].AddSource(select.Params.Output[0]);
            metric.Params.Input[3].SetPersistentData(5.0);
            imperial.Params.Input[3].SetPersistentData(5.0);
            // wrong gets a Material on its profile input instead of a profile.
            wrong.Params.Input[0].AddSource(metric.Params.Output[0]);
            wrong.Params.Input[3].SetPersistentData(5.0);
            mixed.Params.Input[0].AddSource(metric.Params.Output[0]);
            mixed.Params.Input[0].AddSource(imperial.Params.Output[0]);
            Solve();

            Assert.Contains("Provide Materials with consistent units.", mixed.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // empty has nothing wired to it.
            Assert.Contains("Provide valid Materials.", empty.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Contains("Provide valid LCA Profile.It may cause errors.", wrong.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // bare has a profile but neither geometry nor a quantity.
            Assert.Contains("Missing input parameters. Provide Rhino geometry or explicit quantity.It may cause errors.", bare.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // None of the four components that report a problem outputs anything.
            Assert.All(new[] { mixed, empty, wrong, bare }, c => Assert.Empty(Out(c)));
        }
    }
}
