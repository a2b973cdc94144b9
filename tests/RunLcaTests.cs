/*
 * Tests that drive the Run LCA component inside real Grasshopper documents against the server
 * fixture and check its outputs, warnings and uploads. Solve builds a fresh document for each
 * call, sets persistent data on inputs chosen by index, feeds typed lines to the login dialog
 * through Console input and solves once; Results and Total read the two outputs back. Mat and Cons
 * build inputs from the loaded resource collection, and Factor reads the expected factors from the
 * server's own library file. The tests share the active user, the cache file, the database file
 * and the uploads folder, so most of them log in first and reset the cache before they count
 * uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using SeltaDex.LCA;
using SeltaDex.Utilities;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>
    /// Run LCA as a Grasshopper user drives it against the server stand-in: login through the dialog, Update Database,
    /// Run (results, cached rerun, imperial twin), Run in Cloud; and its error paths.
    /// </summary>
    [Collection("Server")]
    public class RunLcaTests
    {
        // the server's uploads folder (stubs/Server/bin/<Configuration>/net48/data/uploads): a file per upload (per second)
        private static readonly string Uploads = Path.Combine(ServerFixture.Root, "stubs", "Server", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name, "net48", "data", "uploads");

        /// <summary>
        /// The server's library: both the expected factors and the file that Update Database must
        /// copy over the installed database.
        /// </summary>
        private static readonly string Library = Path.Combine(ServerFixture.Root, "001_SeltaDex", "resource_dump.json");

        /// <summary>
        /// xUnit builds a new instance for each test, so the assembly load runs before every test.
        /// </summary>
        public RunLcaTests()
        {
            PluginHost.Load();
        }

        // kg CO2e per unit by the server's data
        private static double Factor(string id, string unit) =>
            (double)JObject.Parse(File.ReadAllText(Library))["resources"].First(r => (string)r["_id"] == id)["gwpPerUnit"][unit];

        /// <summary>
        /// Material from the shipped profile with this id; First throws if the id is missing from
        /// the installed database.
        /// </summary>
        private static Material Mat(string id, double quantity, string units, double thickness = 0, UnitTypes unitTypes = UnitTypes.SI) =>
            new Material(ResourceCollection.Resources.First(p => p.Id == id)) { Quantity = quantity, Units = units, Thickness = thickness, UnitTypes = unitTypes };

        private static Construction Cons(string cls, params Material[] materials) => new Construction(materials.ToList()) { Class = cls };

        // Run LCA in a document: constructions on input 0, other inputs by index, the dialog's lines typed in; solved once
        private static GH_Component Solve(IEnumerable<Construction> constructions, string typed, params (int Index, object Value)[] inputs)
        {
            // The Run LCA component, emitted by its GUID as the canvas would.
            GH_Component run = (GH_Component)Instances.ComponentServer.EmitObject(new Guid("aeb1da8f-17cc-4389-b3fc-036002794b07"));
            GH_Document doc = new GH_Document();
            doc.AddObject(run);
            // A null entry stays null rather than being wrapped, so the component sees an empty
            // item.
            if (constructions != null)
                run.Params.Input[0].SetPersistentData(constructions.Select(c => c == null ? null : new GH_SeltaDex(c)).ToArray());
            foreach (var input in inputs)
                run.Params.Input[input.Index].SetPersistentData(input.Value);
            // The login dialog reads its user name and password lines from here, so each solve
            // must set this before solving.
            Console.SetIn(new StringReader(typed));
            doc.NewSolution(true);
            return run;
        }

        /// <summary>
        /// Input 2 is the login toggle; the user name and password are typed into the dialog.
        /// </summary>
        private static void Login(string password) => Solve(null, ServerFixture.UserName + "\n" + password + "\n", (2, true));

        private static List<Construction> Results(GH_Component run) =>
            run.Params.Output[0].VolatileData.AllData(true).Select(g => (Construction)((GH_SeltaDex)g).Value).ToList();

        /// <summary>
        /// Single fails unless output 1 holds exactly one total.
        /// </summary>
        private static double Total(GH_Component run) => (double)run.Params.Output[1].VolatileData.AllData(true).Single().ScriptVariable();

        /// <summary>
        /// Null when the folder has no files yet, which the caller maps to DateTime.MinValue.
        /// </summary>
        private static FileInfo LastUpload() => new DirectoryInfo(Uploads).GetFiles().OrderBy(f => f.LastWriteTimeUtc).LastOrDefault();

        private static IList<string> Warnings(GH_Component run) => run.RuntimeMessages(GH_RuntimeMessageLevel.Warning);

        [Fact]
        public void Run_lca_logs_in_updates_the_database_runs_answers_from_the_cache_and_uploads_for_the_cloud()
        {
            Login(ServerFixture.Password);
            // A valid login leaves an expiry that lies in the future.
            Assert.True(Server.ActiveUser.ExpiredDateTime > DateTime.Now);

            // Update Database: the server's library replaces the database file
            File.WriteAllText(ResourceCollection.ResourceFile, "{}");
            // Writing "{}" first means the equality below holds only if input 5 really rewrote the
            // file.
            Solve(null, "", (5, true));
            Assert.Equal(File.ReadAllText(Library), File.ReadAllText(ResourceCollection.ResourceFile));

            // Run: wall, roof and beam, each by the server's factors
            Func<bool, List<Construction>> constructions = imperial => imperial
                ? new List<Construction> { Cons("EXTERNAL WALL", Mat("concrete_c30_37_generic_fi", 24 / 0.0283168, "cu ft", 0, UnitTypes.Imperial)),
                    Cons("ROOF", Mat("mineral_wool_generic_fi", 40 / 0.092903, "sq ft", 150 / 25.4, UnitTypes.Imperial)),
                    Cons("BEAM", Mat("rebar_steel_generic_de", 0.8 / 0.907185, "US ton", 0, UnitTypes.Imperial)) }
                : new List<Construction> { Cons("EXTERNAL WALL", Mat("concrete_c30_37_generic_fi", 24, "m3")),
                    Cons("ROOF", Mat("mineral_wool_generic_fi", 40, "m2", 150)), Cons("BEAM", Mat("rebar_steel_generic_de", 0.8, "ton")) };
            // Expected kg CO2e: the roof's 40 m2 uses the per-m2 factor, and the beam's 0.8 ton is
            // converted to 800 kg for the per-kg factor.
            double[] absolute = { 24 * Factor("concrete_c30_37_generic_fi", "m3"), 40 * Factor("mineral_wool_generic_fi", "m2"), 800 * Factor("rebar_steel_generic_de", "kg") };
            // Per m3: the wool's 150 mm is 0.15 m, so its m2 factor is divided by 0.15.
            double[] byVolume = { Factor("concrete_c30_37_generic_fi", "m3"), Factor("mineral_wool_generic_fi", "m2") / 0.15, Factor("rebar_steel_generic_de", "kg") * 7850 }; // steel: 7850 kg/m3
            // An empty cache makes the first run go to the server and upload, so the upload checks
            // below can tell fresh runs from cached answers.
            Server.API.ResetCache(Path.Combine(ResourceCollection.ResourceDir, "cache.bin")); // as on the plug-in's load
            // uploaded starts at MaxValue so that the first pass accepts any new upload.
            DateTime before = LastUpload()?.LastWriteTimeUtc ?? DateTime.MinValue, uploaded = DateTime.MaxValue;

            // Two metric runs, then the imperial twin: 24 / 0.0283168 cu ft converts back to the
            // same 24 m3, so all three passes expect identical results.
            foreach (bool imperial in new[] { false, false, true })
            {
                GH_Component run = Solve(constructions(imperial), "", (1, true));
                List<Construction> results = Results(run);

                Assert.Empty(Warnings(run));
                // The total output is the sum of the three absolute results.
                Assert.Equal(absolute.Sum(), Total(run), 6);
                Assert.Equal(absolute.Select(a => Math.Round(a, 6)), results.Select(c => Math.Round(c.ResultAbsolute, 6)));
                Assert.Equal(byVolume.Select(v => Math.Round(v, 6)), results.Select(c => Math.Round(c.ResultByVolume, 6)));
                // Shares are percentages rounded to one decimal, e.g. a/sum*100.
                Assert.Equal(absolute.Select(a => Math.Round(a / absolute.Sum() * 100, 1)), results.Select(c => c.ResultShare));
                // The largest absolute result gets quintile 1, the smallest 5 and the middle one
                // 3.
                Assert.Equal(new[] { 1d, 5d, 3d }, results.Select(c => c.AbsoluteShareQuintile)); // wall > beam > roof
                Assert.Equal(new[] { 3d, 5d, 1d }, results.Select(c => c.IntensityQuintile)); // beam > wall > roof per m3
                Assert.All(results, c => Assert.Equal("SUCCESS", c.Status));
                Assert.All(results, c => Assert.Equal("", c.Warnings));
                // Only the first pass may leave a newer upload; on later passes the latest file
                // must be no newer than the previous one.
                Assert.True(LastUpload().LastWriteTimeUtc > before && LastUpload().LastWriteTimeUtc <= uploaded); // reruns and imperial twin: from the cache
                uploaded = LastUpload().LastWriteTimeUtc;
            }

            // Run in Cloud with the gross area: the server holds the sheet with the gross area row
            Solve(constructions(false), "", (1, true), (3, true), (4, 1200.0));
            // A cloud run (input 3) must upload a new file even though the cache could answer the
            // run.
            Assert.True(LastUpload().LastWriteTimeUtc > uploaded);
            using (FileStream file = LastUpload().OpenRead())
            {
                // The gross area from input 4 ends up as the last row of the uploaded workbook.
                Assert.Equal(new object[] { "SURFACE", "Gross Internal Floor Area", 1200d, "m2" }, new ExcelImport().GetWorkBook2(file).Last().Values.Values);
            }
        }

        [Fact]
        public void Run_needs_a_login_that_has_not_expired()
        {
            List<Construction> wall = new List<Construction> { Cons("EXTERNAL WALL", Mat("concrete_c30_37_generic_fi", 24, "m3")) };

            // never logged in: no expiry ahead
            Server.ActiveUser = new User();
            // A new User has no expiry ahead, so the run stops with a warning and a total of 0.
            GH_Component run = Solve(wall, "", (1, true));
            Assert.Equal(new[] { "Login action required" }, Warnings(run));
            Assert.Equal(0, Total(run));

            // a wrong password in the dialog leaves no active user
            Login("wrong password");
            // The failed login clears the active user, and a run afterwards still asks for a
            // login.
            Assert.Null(Server.ActiveUser);
            Assert.Equal(new[] { "Login action required" }, Warnings(Solve(wall, "", (1, true))));
        }

        [Fact]
        public void Run_asks_for_valid_constructions_in_consistent_units()
        {
            // A null construction in the list is rejected before any calculation.
            Assert.Equal(new[] { "Provide valid Constructions." }, Warnings(Solve(new Construction[] { null }, "", (1, true))));

            Construction metric = Cons("SLAB", Mat("concrete_c30_37_generic_fi", 24, "m3"));
            Construction imperial = Cons("SLAB", Mat("concrete_c30_37_generic_fi", 850, "cu ft", 0, UnitTypes.Imperial));
            // Mixing SI and Imperial materials in one run is rejected.
            Assert.Equal(new[] { "Provide Materials with consistent units." }, Warnings(Solve(new[] { metric, imperial }, "", (1, true))));
        }

        [Fact]
        public void One_material_in_several_thicknesses_gets_the_result_of_each_thickness_and_an_update_with_the_run_warns_of_nothing()
        {
            // This test logs in and resets the cache itself, so it does not depend on the order in
            // which tests run.
            Login(ServerFixture.Password);
            Server.API.ResetCache(Path.Combine(ResourceCollection.ResourceDir, "cache.bin"));
            double f = Factor("mineral_wool_generic_fi", "m2");
            Func<double[], UnitTypes, Construction[]> roofs = (thicknesses, unitTypes) => new[] { 40, 20, 10 }.Select((q, i) => Cons("ROOF", unitTypes == UnitTypes.SI
                ? Mat("mineral_wool_generic_fi", q, "m2", thicknesses[i]) : Mat("mineral_wool_generic_fi", q / 0.092903, "sq ft", thicknesses[i], unitTypes))).ToArray();

            // metric: 150 mm, 12.5 mm and none (the server takes the profile's 100 mm); run twice, the second from the cache; then imperial: 6 in, 1/2 in, none
            foreach (var (thicknesses, unitTypes, millimetres) in new[] { (new[] { 150, 12.5, 0 }, UnitTypes.SI, new[] { 150, 12.5, 100 }),
                (new[] { 150, 12.5, 0 }, UnitTypes.SI, new[] { 150, 12.5, 100 }), (new[] { 6, 0.5, 0 }, UnitTypes.Imperial, new[] { 152d, 13, 100 }) })
            {
                // Each pass also sets input 5 (Update Database) alongside the run, and no warning
                // may come from the pair.
                GH_Component run = Solve(roofs(thicknesses, unitTypes), "", (1, true), (5, true));

                Assert.Empty(Warnings(run));
                // The absolute result depends only on the area, not on the thickness.
                Assert.Equal(new[] { 40 * f, 20 * f, 10 * f }.Select(a => Math.Round(a, 6)), Results(run).Select(c => Math.Round(c.ResultAbsolute, 6)));
                // Per m3 is the m2 factor over the thickness in metres, e.g. 12.5 mm gives
                // f*1000/12.5 = 80f; the imperial 6 in and 0.5 in are expected as 152 and 13 mm.
                Assert.Equal(millimetres.Select(mm => Math.Round(f * 1000 / mm, 6)), Results(run).Select(c => Math.Round(c.ResultByVolume, 6)));
            }
        }

        [Fact]
        public void Grouped_construction_gets_its_result_over_its_whole_volume()
        {
            Login(ServerFixture.Password);
            Construction wall = Cons("EXTERNAL WALL", Mat("concrete_c30_37_generic_fi", 12, "m3"), Mat("mineral_wool_generic_fi", 40, "m2", 150));

            Construction result = Results(Solve(new[] { wall }, "", (1, true))).Single();

            // The grouped result adds the parts: 12 m3 of concrete plus 40 m2 of wool.
            double absolute = 12 * Factor("concrete_c30_37_generic_fi", "m3") + 40 * Factor("mineral_wool_generic_fi", "m2");
            Assert.Equal(absolute, result.ResultAbsolute, 6);
            // The divisor is the total volume, 12 + 40*0.15 = 18 m3.
            Assert.Equal(absolute / (12 + 40 * 0.15), result.ResultByVolume, 6); // 12 m3 of concrete, 6 m3 of wool
        }
    }
}
