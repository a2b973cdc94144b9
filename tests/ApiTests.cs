/*
 * Checks the API library from two sides: workbook round trips, where a sheet written by
 * ExcelExport.FillSheet or built by hand is read back with ExcelImport, and calls through an
 * Interface instance to the server behind the "Server" collection. Tests that reach the server log
 * in first with the fixture's user, and the Interface calls get the fixed version, plug-in version
 * and security token constants where they take them. Expected emissions are computed from the
 * resource library file under the fixture's root, so they follow whatever factors that file holds.
 * Tests pass nothing to each other except files under the SeltaDex folder in Appdata: the sheets,
 * the stored user and the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>
    /// The API library (002_BelteVex): the materials sheet and the results sheet, and, through Interface as the
    /// plug-in calls it, login, the LCA run and its cache, the resource library and the results download.
    /// </summary>
    [Collection("Server")]
    public class ApiTests
    {
        private const string Version = "Grasshopper";
        private const string PluginVersion = "1.2";
        private const string SecurityToken = "YOUR_SECURITY_TOKEN";

        /// <summary>
        /// xUnit builds a new ApiTests for each test, so every test has its own Interface, and
        /// anything one test leaves for another exists only in files.
        /// </summary>
        private readonly Interface api = new Interface();

        private static string AppdataPath(params string[] parts)
        {
            return Path.Combine(new[] { Environment.GetEnvironmentVariable("Appdata"), "SeltaDex" }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Category repeats the class and Type is always "generic"; leaving out the thickness
        /// passes 0.
        /// </summary>
        private static MaterialInfo Material(string cls, string resourceId, string name, double quantity, string unit, double thickness = 0)
        {
            return new MaterialInfo(0, 0) { Class = cls, Category = cls, ResourceId = resourceId, Material = name, Type = "generic", Quantity = quantity, Unit = unit, Thickness = thickness };
        }

        // kg CO2e per unit from the server's library (001_SeltaDex/resource_dump.json)
        private static double Factor(string resourceId, string unit)
        {
            JObject library = JObject.Parse(File.ReadAllText(Path.Combine(ServerFixture.Root, "001_SeltaDex", "resource_dump.json")));
            return (double)library["resources"].First(r => (string)r["_id"] == resourceId)["gwpPerUnit"][unit];
        }

        private static List<CalculationResult2> ReadSheet(string name)
        {
            using (FileStream file = File.OpenRead(AppdataPath("LCATests", name + ".xlsx")))
            {
                return new ExcelImport().GetWorkBook2(file).ToList();
            }
        }

        [Fact]
        public void FillSheetImperialWritesRowsSolidityAndGrossAreaThatGetWorkBook2ReadsBack()
        {
            // 10 m3 of brick, 203 mm and 8 in thick, at 80 % solidity, with a comment, an extra
            // field and a warning, so the SOLIDITY, COMMENT, FIRERATING and WARNINGS columns all
            // get values.
            MaterialInfo brick = Material("EXTERNAL WALL", "clay_brick_generic_dk", "Clay brick masonry, generic", 10, "M3", 203);
            brick.ThicknessIn = 8;
            brick.Volume = 10;
            brick.Solidity = 80;
            brick.Comment = "outer leaf";
            brick.ExtraInfo.Add("FireRating", "EI60");
            brick.Warning = "check the mortar";
            brick.IsValidThickness = true;
            MaterialInfo board = Material("INTERNAL WALL", "gypsum_board_generic_se", "Gypsum plasterboard 13 mm, generic", 25, "M2", 13);
            MaterialInfo copy = new MaterialInfo(brick); // as the sheet's callers copy a material

            // The copy goes into the sheet, not brick itself; 1200 is the gross internal floor
            // area, which comes back as 1200 sq ft under Imperial units.
            Assert.Equal("success", new ExcelExport().FillSheet("imperial", new List<MaterialInfo> { copy, board }, "Tests", new List<string> { "FireRating" }, 1200, UnitTypes.Imperial));
            List<CalculationResult2> rows = ReadSheet("imperial");

            Assert.Equal(4, rows.Count); // two materials, the empty row, the gross-area row
            // Imperial units put THICKNESS_IN before THICKNESS_MM; the metric test expects the
            // opposite order.
            Assert.Equal(new[] { "CLASS", "MATERIAL", "QUANTITY", "QTY_TYPE", "THICKNESS_IN", "THICKNESS_MM" }, rows[0].Values.Keys.Take(6));
            Assert.Equal(8d, rows[0].Values["THICKNESS_IN"]);
            Assert.Equal(8d, rows[0].Values["QUANTITY"]); // 10 m3 at 80 % solidity
            // Solidity scales the volume as well: 10 m3 × 0.8 = 8.
            Assert.Equal(8d, rows[0].Values["VOLUME_M3"]);
            // The material's own comment comes first, then "; solidity 80 %"; with no comment of
            // its own, the metric test expects "Solidity 90 %".
            Assert.Equal("outer leaf; solidity 80 %", rows[0].Values["COMMENT"]);
            // The extra field named in the list is read back under its upper-case header.
            Assert.Equal("EI60", rows[0].Values["FIRERATING"]);
            Assert.Equal(new object[] { 80d, "check the mortar" }, new[] { rows[0].Values["SOLIDITY"], rows[0].Values["WARNINGS"] });
            // IsValidThickness, set on brick, has to survive both the copy constructor and
            // FillSheet.
            Assert.True(copy.IsValidThickness);
            // The board is M2 and this test sets no solidity on it, so its quantity of 25 is
            // unchanged and its comment is empty.
            Assert.Equal(25d, rows[1].Values["QUANTITY"]);
            Assert.Equal("", rows[1].Values["COMMENT"]);
            // The blank row between the materials and the gross area is still returned, as a row
            // with no values.
            Assert.Empty(rows[2].Values);
            // The SURFACE row holds the class, the label, the area and its unit, in that order.
            Assert.Equal(new object[] { "SURFACE", "Gross Internal Floor Area", 1200d, "sq ft" }, rows[3].Values.Values);
        }

        [Fact]
        public void FillSheetMetricPutsMillimetresFirstAndNoGrossRowWithoutArea()
        {
            MaterialInfo wool = Material("ROOF", "mineral_wool_generic_fi", "Mineral wool insulation, generic", 40, "M2", 150);
            wool.Solidity = 90;

            // With a gross area of 0 there is no SURFACE row, and Single below shows that no blank
            // row is written either.
            new ExcelExport().FillSheet("metric", new List<MaterialInfo> { wool }, "Tests", new List<string>(), 0, UnitTypes.SI);
            List<CalculationResult2> rows = ReadSheet("metric");

            Assert.Single(rows);
            // In metric order THICKNESS_MM sits at index 4 and THICKNESS_IN at index 5.
            Assert.Equal(new[] { "THICKNESS_MM", "THICKNESS_IN" }, rows[0].Values.Keys.Skip(4).Take(2));
            Assert.Equal(150d, rows[0].Values["THICKNESS_MM"]);
            Assert.Equal(40d, rows[0].Values["QUANTITY"]); // solidity scales the quantity of M3 rows only
            Assert.Equal("Solidity 90 %", rows[0].Values["COMMENT"]);
            Assert.Equal(90d, rows[0].Values["SOLIDITY"]); // no warnings: no WARNINGS column over it
            Assert.False(rows[0].Values.ContainsKey("WARNINGS"));
        }

        [Fact]
        public void GetCalculationResultsReadsPercentOfTotalAndThicknessValidity()
        {
            string[] header = { "CLASS", "IFCMATERIAL", "RESULT_STATUS", "RESULT_ABSOLUTE", "RESULT_BY_VOLUME", "DATA_ID", "DATA_LABEL", "UNIT", "THICKNESS" };
            object[][] lines =
            {
                new object[] { "SLAB", "Concrete", "SUCCESS", 10d, 264d, "c", "Concrete", "m3", "0" },
                new object[] { "ROOF", "Wool", "SUCCESS", 10d, 14.4, "w", "Wool", "m2", "12.5" },
                new object[] { "WALL", "Brick", "IGNORED", 10d, 0d, null, null, "kg", null } // empty cells: none in the row
            };
            // Writes the header and the three lines into the workbook it is given; a null writes
            // no cell at all, so the ignored row has no DATA_ID, DATA_LABEL or THICKNESS cells.
            // The bytes go into a new stream because Write leaves the first stream positioned at
            // its end.
            Func<IWorkbook, MemoryStream> write = workbook =>
            {
                ISheet sheet = workbook.CreateSheet("Results");
                for (int r = 0; r <= lines.Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < header.Length; c++)
                    {
                        object value = r == 0 ? header[c] : lines[r - 1][c];
                        if (value is double number)
                            row.CreateCell(c).SetCellValue(number);
                        else if (value != null)
                            row.CreateCell(c).SetCellValue((string)value);
                    }
                }
                MemoryStream file = new MemoryStream();
                workbook.Write(file);
                return new MemoryStream(file.ToArray());
            };

            List<CalculationResult> results = new ExcelImport().GetCalculationResults(write(new HSSFWorkbook())).ToList();

            // Every row has RESULT_ABSOLUTE 10 out of a total of 30, the IGNORED row included;
            // 33.333 rounds to 33.3, and the last expected value of 33.4 makes the three add up to
            // 100.
            Assert.Equal(new[] { 33.3, 33.3, 33.4 }, results.Select(r => Math.Round(r.PercentOfTotal, 6)));
            // A thickness of "0" gives 0 and is not valid, "12.5" is valid, and a missing cell
            // gives -1 and is not valid.
            Assert.Equal(new[] { false, true, false }, results.Select(r => r.IsValidThickness));
            Assert.Equal(new[] { 0d, 12.5, -1d }, results.Select(r => r.Thickness));
            Assert.Equal("m2", results[1].Unit);
            // In a CalculationResult, missing text cells come back as empty strings.
            Assert.Equal(new[] { "IGNORED", "", "", "kg" }, new[] { results[2].ResultStatus, results[2].IdData, results[2].DataLabel, results[2].Unit });

            // the same sheet as .xlsx: each value under its own column's header
            Dictionary<string, object> brick = new ExcelImport().GetWorkBook2(write(new XSSFWorkbook())).Last().Values;
            Assert.Equal(new object[] { "IGNORED", "kg" }, new[] { brick["RESULT_STATUS"], brick["UNIT"] });
            // GetWorkBook2 leaves a missing cell out of Values altogether, so the key is absent
            // rather than empty.
            Assert.False(brick.ContainsKey("DATA_ID"));
        }

        [Fact]
        public void ApiLoginStoresTheTokenAndAWrongPasswordClearsIt()
        {
            // Load reads back what ApiLogin stored, so matching tokens show that the login was
            // saved.
            User user = api.ApiLogin(ServerFixture.UserName, ServerFixture.Password);
            User stored = new User();
            stored.Load();

            Assert.NotNull(user);
            Assert.Equal(user.Token, stored.Token);
            Assert.True(stored.ExpiredDateTime > DateTime.Now);

            // The server answers a wrong password with 403; ApiLogin is then expected to return
            // null and to store a user with no token and an expiry that has already passed.
            Assert.Null(api.ApiLogin(ServerFixture.UserName, "wrong password"));
            stored.Load();
            Assert.Null(stored.Token);
            Assert.True(stored.ExpiredDateTime < DateTime.Now);
        }

        [Fact]
        public void RunLcaComputesResultsOnTheServerAndAnswersTheSameMaterialsFromTheCache()
        {
            // A local function gives each request a fresh list, so the cached answer has to match
            // materials that are equal in value, not the same objects.
            List<MaterialInfo> Materials() => new List<MaterialInfo>
            {
                Material("SLAB", "concrete_c30_37_generic_fi", "Ready-mix concrete C30/37, generic", 12, "M3"),
                Material("ROOF", "mineral_wool_generic_fi", "Mineral wool insulation, generic", 40, "M2", 150),
                Material("BEAM", "rebar_steel_generic_de", "Reinforcing steel bar, generic", 0.8, "ton")
            };
            // Steel goes in as 0.8 ton and is expected back in kg, so its figure is 800 × the kg
            // factor; all three are rounded to six places, like the results they are compared
            // with.
            double[] expected = new[] { 12 * Factor("concrete_c30_37_generic_fi", "m3"), 40 * Factor("mineral_wool_generic_fi", "m2"), 800 * Factor("rebar_steel_generic_de", "kg") }.Select(e => Math.Round(e, 6)).ToArray();
            // Emptying the cache file makes the first request go to the server.
            api.ResetCache(AppdataPath("cache.bin"));
            Assert.NotNull(api.ApiLogin(ServerFixture.UserName, ServerFixture.Password));

            // With nothing cached, StartCalculationRequest uploads the materials and returns null;
            // GetCalculationResult then fetches the results.
            Assert.Null(api.StartCalculationRequest("SeltaDex_Grasshopper", Materials(), Version, PluginVersion, new List<string>(), 0, UnitTypes.SI, SecurityToken, "Rhino/Grasshopper", false));
            List<CalculationResult> computed = api.GetCalculationResult("SeltaDex_Grasshopper", Version, PluginVersion, SecurityToken).ToList();

            Assert.Equal(new[] { "m3", "m2", "kg" }, computed.Select(r => r.Unit));
            Assert.Equal(expected, computed.Select(r => Math.Round(r.ResultAbsolute, 6)));
            // 40 m2 of 150 mm wool is 40 × 0.15 = 6 m3, so the result per volume is 40 × factor /
            // 6 = factor / 0.15.
            Assert.Equal(Factor("mineral_wool_generic_fi", "m2") / 0.15, computed[1].ResultByVolume, 6); // per m3 of 150 mm wool
            // One cache entry for each of the three materials.
            Assert.Equal(3, api.TestGetCache(AppdataPath("cache.bin")).Count);

            // The same materials again are answered from the cache, so this call returns results
            // rather than null.
            List<CalculationResult> cached = api.StartCalculationRequest("SeltaDex_Grasshopper", Materials(), Version, PluginVersion, new List<string>(), 0, UnitTypes.SI, SecurityToken, "Rhino/Grasshopper", false).ToList();

            Assert.Equal(expected, cached.Select(r => Math.Round(r.ResultAbsolute, 6)));
            Assert.Equal(expected.Select(e => Math.Round(e / expected.Sum() * 100, 1)), cached.Select(r => r.PercentOfTotal));
            // With three rows a fifth is 0.6, and the rounded bounds 1, 1, 2 and 2 place the
            // largest, second and third rows in quintiles 1, 3 and 5, as the server's SetQuintiles
            // ranks them.
            Assert.Equal(new[] { 1d, 5d, 3d }, cached.Select(r => r.AbsoluteShareQuintile)); // concrete > steel > wool
            Assert.Equal(new[] { 3d, 5d, 1d }, cached.Select(r => r.IntensityQuintile)); // steel > concrete > wool per m3
        }

        [Fact]
        public void UpdateResourceLibraryWritesTheServersLibrary()
        {
            string path = AppdataPath("library_test.json");
            Directory.CreateDirectory(AppdataPath());
            // Deleting first shows that this call writes the file; the folder is created
            // beforehand because File.Delete throws when the directory is missing but not when
            // only the file is.
            File.Delete(path);
            Assert.NotNull(api.ApiLogin(ServerFixture.UserName, ServerFixture.Password));

            // UpdateResourceLibrary is expected to return 1 and to write the library to the first
            // path exactly as the server holds it.
            Assert.Equal(1, api.UpdateResourceLibrary(path, path + ".tmp", SecurityToken));
            Assert.Equal(File.ReadAllText(Path.Combine(ServerFixture.Root, "001_SeltaDex", "resource_dump.json")), File.ReadAllText(path));
        }

        [Fact]
        public void TestWriteExcelWritesResultsBesideTheUploadedFile()
        {
            // Two rows of the same glulam profile, 5 m3 and 20 m2, written to
            // LCATests/upload.xlsx.
            new ExcelExport().FillSheet("upload", new List<MaterialInfo>
            {
                Material("COLUMN", "glulam_gl30c_fi", "Glued laminated timber GL30c, Liimapuu Oy", 5, "M3"),
                Material("COLUMN", "glulam_gl30c_fi", "Glued laminated timber GL30c, Liimapuu Oy", 20, "M2")
            }, "Tests", new List<string>(), 0, UnitTypes.SI);
            string results = AppdataPath("LCATests", "results.xls");
            // Deleted so that the file read below can only be the one this call writes.
            File.Delete(results);
            Assert.NotNull(api.ApiLogin(ServerFixture.UserName, ServerFixture.Password));

            // The results are expected in results.xls, in the same folder as the uploaded sheet.
            api.TestWriteExcel(AppdataPath("LCATests", "upload.xlsx"), "Tests", PluginVersion);

            List<CalculationResult> rows;
            using (FileStream file = File.OpenRead(results))
            {
                rows = new ExcelImport().GetCalculationResults(file).ToList();
            }
            // 5 m3 × the m3 factor.
            Assert.Equal(5 * Factor("glulam_gl30c_fi", "m3"), rows[0].ResultAbsolute, 6);
            Assert.Equal("SUCCESS", rows[0].ResultStatus);
            Assert.Equal("IGNORED", rows[1].ResultStatus); // glulam has no m2 factor
            // The warning names the unit that was refused.
            Assert.Contains("m2", rows[1].Warning);
        }
    }
}
