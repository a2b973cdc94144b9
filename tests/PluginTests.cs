using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using SeltaDex.GUI;
using SeltaDex.HelperLibraries;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>Loads SeltaDex.gha (beside the tests) into the stand-in host, as Grasshopper does, before a test touches the plug-in's types.</summary>
    public static class PluginHost
    {
        /// <summary>
        /// The plug-in is expected in the test output folder, and the shipped resource_dump.json is
        /// read from the same folder.
        /// </summary>
        public static readonly string Gha = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SeltaDex.gha");

        public static GH_AssemblyInfo Load() => Instances.ComponentServer.LoadAssembly(Gha);
    }

    // In the server's collection: the install test removes the database file that a Run LCA test's update reads
    [Collection("Server")]
    public class PluginTests
    {
        private readonly GH_AssemblyInfo info;

        /// <summary>
        /// xUnit builds a new instance for every test, so the plug-in is loaded before each test,
        /// not once for the class.
        /// </summary>
        public PluginTests()
        {
            info = PluginHost.Load();
        }

        private static JArray ShippedLibrary() =>
            (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(PluginHost.Gha), "resource_dump.json")))["resources"];

        [Fact]
        public void Plugin_loads_creates_its_objects_and_installs_the_database()
        {
            Assert.Equal("SeltaDex", info.Name);
            Assert.Equal(24, info.Icon.Width);

            // every component and the LCA Object parameter, the hidden older versions too
            string[] ids =
            {
                "fee28a15-a850-470c-8a57-48c852413950", "70f8b5b4-7109-4ad0-9166-5deb6c17af24", "cbe0314f-1c33-4cd0-bd24-853c4f587d47",
                "a0c2a5e0-1ecb-422e-9ff7-941b95f3bd7b", "4b782477-3c3e-451f-ab12-278f18d6080e", "eb05852d-ea76-41cd-9fbb-80c026a0f510",
                "fadf4851-2800-4e43-bd96-b2a3d399e63b", "9d19394d-c81e-4dd9-a47f-3d56352bdf6c", "aeb1da8f-17cc-4389-b3fc-036002794b07",
                "ff98aa3c-7d48-43ef-a826-e3dfdc91c623", "0974a9cc-443d-47a9-aac1-5cd81983e33d", "9e0cd196-e781-497b-bdf4-2e0dc2440931"
            };
            foreach (string id in ids)
            {
                GH_DocumentObject obj = Instances.ComponentServer.EmitObject(new Guid(id));
                Assert.Equal("SeltaDex", obj.Category);
            }
            // ids[11] is the LCA Object parameter; the other ids are components.
            Assert.IsType<Param_SeltaDex_GUI>(Instances.ComponentServer.EmitObject(new Guid(ids[11])));
            // ids[8] is the Run LCA component, which RunLcaTests emits by the same id.
            Assert.Equal(24, Instances.ComponentServer.EmitObject(new Guid(ids[8])).Icon_24x24.Height);

            // the database, installed into Appdata\SeltaDex on the first load, is read into the filter menus
            string installed = Path.Combine(Environment.GetEnvironmentVariable("Appdata"), "SeltaDex", "resource_dump.json");
            // An empty CollectionError means the database was read without failure; the count is
            // compared with the copy shipped beside the plug-in.
            Assert.Equal("", ResourceCollection.CollectionError);
            Assert.Equal(ShippedLibrary().Count, ResourceCollection.Resources.Count);
            Assert.Equal("Finland", ResourceCollection.Countries["FI"]);
            Assert.Equal("CML", ResourceCollection.Domains["CML"]);
            Assert.Contains("concrete", ResourceCollection.SubTypes.Keys);
            Assert.Contains("generic", ResourceCollection.Types.Keys);
            Assert.Contains("RTS EPD", ResourceCollection.DataSource.Keys);
            Assert.Contains("EXTERNAL WALL", ResourceCollection.Classes);

            // Deleting the file first makes GetResourceFile reinstall it from the shipped copy,
            // whatever a Run LCA update left there before.
            File.Delete(installed);
            ResourceCollection.GetResourceFile();
            Assert.Equal(File.ReadAllText(Path.Combine(Path.GetDirectoryName(PluginHost.Gha), "resource_dump.json")), File.ReadAllText(installed));
        }

        [Fact]
        public void FilterResources_keeps_profiles_matching_every_filter_the_search_and_assemblies()
        {
            // "ALL" in every filter keeps the whole database.
            Assert.Equal(ResourceCollection.Resources.Count, Component_LCAProfile.FilterResources("ALL", "ALL", "ALL", "ALL", "ALL").Count);

            // a domain is one of the data properties; every filter must match
            List<LCAProfile> filtered = Component_LCAProfile.FilterResources("EPD", "FI", "ALL", "manufacturer", "ALL");
            // The expected count comes from the raw JSON. The first argument matches one entry of
            // dataProperties, the second matches isoCountryCode, and the fourth matches
            // environmentDataSourceType.
            int expected = ShippedLibrary().Count(r => r["dataProperties"].Values<string>().Contains("EPD") && (string)r["isoCountryCode"] == "FI" && (string)r["environmentDataSourceType"] == "manufacturer");
            Assert.Equal(expected, filtered.Count);
            Assert.All(filtered, p => Assert.True(p.Data.Contains("EPD") && p.Country == "FI" && p.Type == "manufacturer"));

            // the search text, in any case, in the search string or the full name
            List<LCAProfile> searched = Component_LCAProfile.FilterResources("ALL", "ALL", "ALL", "ALL", "ALL", "FINLAND");
            Assert.NotEmpty(searched);
            Assert.All(searched, p => Assert.Contains("finland", (p.SearchString + p.FullName).ToLower()));
            // SearchResources narrows the list in place, so the FINLAND search still holds.
            // "Concrete" is matched whatever its case.
            Component_LCAProfile.SearchResources(ref searched, "Concrete");
            Assert.All(searched, p => Assert.True(p.Country == "FI" && (p.SearchString + p.FullName).ToLower().Contains("concrete")));

            // systems and assemblies: only the multi-part ones
            List<LCAProfile> assemblies = Component_LCAProfile.FilterResources("ALL", "ALL", "ALL", "ALL", "ALL", "", true);
            // isMultiPart is compared as the string "true".
            Assert.Equal(ShippedLibrary().Count(r => (string)r["isMultiPart"] == "true"), assemblies.Count);
            Assert.All(assemblies, p => Assert.Equal("true", p.IsMultiPart));
        }

        // A Define Material component in a document, given a profile, geometry, thickness and quantity
        private static Material DefineMaterial(string unitName, Func<LCAProfile, bool> profile, GeometryBase geometry, double? thickness, double? quantity, out GH_Component component)
        {
            // Inputs are 0 profile, 1 geometry, 2 thickness (mm, or inches for Imperial) and 3
            // quantity. A null argument leaves that input empty.
            Component_DefineMaterialSwitcher_GUI define = new Component_DefineMaterialSwitcher_GUI();
            GH_Document doc = new GH_Document();
            doc.AddObject(define);
            define.SwitchUnit(unitName);
            // First throws InvalidOperationException when no profile in the database matches the
            // predicate.
            define.Params.Input[0].SetPersistentData(ResourceCollection.Resources.First(profile));
            if (geometry != null) define.Params.Input[1].SetPersistentData(geometry);
            if (thickness != null) define.Params.Input[2].SetPersistentData(thickness.Value);
            if (quantity != null) define.Params.Input[3].SetPersistentData(quantity.Value);
            doc.NewSolution(true);
            component = define;
            // With FirstOrDefault and ?., an empty output gives null instead of throwing.
            return (Material)((GH_SeltaDex)define.Params.Output[0].VolatileData.AllData(true).FirstOrDefault())?.Value;
        }

        /// <summary>
        /// True only for exactly these units, in this order.
        /// </summary>
        private static bool Only(LCAProfile p, params string[] units) => p.AllowedUnits.SequenceEqual(units);

        /// <summary>
        /// A closed 2 x 3 x 4 box: its volume is 24 and its surface is 2 x (6 + 8 + 12) = 52.
        /// </summary>
        private static readonly Brep box = new Brep(
            new[] { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 3, 0), new Point3d(0, 3, 0), new Point3d(0, 0, 4), new Point3d(2, 0, 4), new Point3d(2, 3, 4), new Point3d(0, 3, 4) },
            new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } });

        /// <summary>
        /// A flat 5 x 2 surface with an area of 10.
        /// </summary>
        private static readonly Surface plate = new Surface(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 2, 0), new Point3d(0, 2, 0) });

        [Fact]
        public void DefineMaterial_takes_the_quantity_from_the_geometry_unless_given()
        {
            GH_Component component;

            // m3 of a closed brep: its volume
            Material solid = DefineMaterial("SI", p => p.AllowedUnits[0] == "m3", box, null, null, out component);
            Assert.Equal(24, solid.Quantity, 6);
            Assert.Equal("m3", solid.Units);
            Assert.Equal(UnitTypes.SI, solid.UnitTypes);
            // The material keeps the given geometry object itself.
            Assert.Same(box, solid.GeometryBase);

            // m3 of an open surface: its area x the thickness in mm
            Assert.Equal(2, DefineMaterial("SI", p => p.AllowedUnits[0] == "m3", plate, 200, null, out component).Quantity, 6);

            // m2: the area, the thickness kept in mm
            Material slab = DefineMaterial("SI", p => Only(p, "m2"), box, 320, null, out component);
            // 52 is the whole box surface. The 320 mm is stored but does not scale an m2 quantity.
            Assert.Equal(52, slab.Quantity, 6);
            Assert.Equal(320, slab.Thickness);

            // the explicit quantity wins; a thickness for another unit than m2 is ignored
            Material given = DefineMaterial("SI", p => p.AllowedUnits[0] == "m3", box, 200, 7.5, out component);
            Assert.Equal(7.5, given.Quantity);
            // The thickness becomes 0 when the unit is not m2. The warning must match word for
            // word, its spacing included.
            Assert.Equal(0, given.Thickness);
            Assert.Contains("Thickness will be ignored.It may cause errors.", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            // Imperial: the model's metric quantity converted, the thickness in inches, the imperial unit name
            Material imperial = DefineMaterial("Imperial", p => p.AllowedUnits[0] == "m3", plate, 10, null, out component);
            // 10 m2 x 10 in x 0.0254 = 2.54 m3, and 2.54 x 35.3147 ≈ 89.70 cu ft.
            Assert.Equal(10 * 10 * 0.0254 * 35.3147, imperial.Quantity, 6);
            Assert.Equal("cu ft", imperial.Units);
            Assert.Equal(UnitTypes.Imperial, imperial.UnitTypes);
        }
    }
}
