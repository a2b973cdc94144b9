// Stand-in for the vendor's cloud (the SeltaDex server that 002_BelteVex/Http.cs calls): login, the upload of the
// materials sheet, its results, the resource library and the mapping/benchmark files, on http://127.0.0.1:<port>/.
// Every answer is computed from what the client sends and the data in the data folder beside Server.exe
// (users.json, resource_dump.json = 001_SeltaDex/resource_dump.json, the mapping and benchmark files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeltaDex.Server
{
    public static class Program
    {
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private static readonly string UploadDir = Path.Combine(DataDir, "uploads");
        private static readonly Dictionary<string, DateTime> Tokens = new Dictionary<string, DateTime>();
        private static readonly Dictionary<string, byte[]> Results = new Dictionary<string, byte[]>();
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "/app/importMappingFile", "importMappingFile.csv" },
            { "/app/dumpIndicatorBenchmarks", "dumpIndicatorBenchmarks.csv" },
            { "/app/api/getBenchmarks", "getBenchmarks.json" },
            { "/app/api/getResourceLibrary", "resource_dump.json" }
        };
        private static readonly DataFormatter Formatter = new DataFormatter(CultureInfo.InvariantCulture);
        private const int ExpiresIn = 3600;

        public static void Main(string[] args)
        {
            Directory.CreateDirectory(UploadDir);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("SeltaDex server stand-in listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Send(context, 500, "text/plain", ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            Console.WriteLine(context.Request.HttpMethod + " " + path);

            if (path == "/app/api/login")
            {
                JObject login = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                JObject users = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "users.json")));
                if (!users["users"].Any(u => (string)u["username"] == (string)login["username"] && (string)u["password"] == (string)login["password"]))
                {
                    Send(context, 403, "text/plain", "Wrong username or password");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = DateTime.UtcNow.AddSeconds(ExpiresIn);
                Send(context, 200, "application/json", JsonConvert.SerializeObject(new { username = (string)login["username"], access_token = token, expires_in = ExpiresIn }));
            }
            else if (path == "/app/api/startCalculationRequest")
            {
                Dictionary<string, byte[]> form = ReadMultipart(context.Request);
                string fileToken = Encoding.UTF8.GetString(form["fileToken"]);
                byte[] results;
                try
                {
                    results = Calculate(form["importFile"]);
                }
                catch (Exception ex)
                {
                    Send(context, 400, "text/plain", "The import file is not a materials sheet: " + ex.Message);
                    return;
                }
                string file = Path.Combine(UploadDir, Path.GetFileName(fileToken) + ".xlsx");
                File.WriteAllBytes(file, form["importFile"]);
                Results[fileToken] = results;
                Send(context, 200, "text/plain", file);
            }
            else if (path == "/app/api/getCalculationResults" && Authorized(query["bearerToken"]))
            {
                if (Results.TryGetValue(query["fileToken"] ?? "", out byte[] xls))
                    Send(context, 200, "application/vnd.ms-excel", xls);
                else
                    Send(context, 410, "text/plain", "No upload with this fileToken");
            }
            else if (Files.ContainsKey(path) && Authorized(query["bearerToken"]))
            {
                Send(context, 200, Files[path].EndsWith(".json") ? "application/json" : "text/csv", File.ReadAllBytes(Path.Combine(DataDir, Files[path])));
            }
            else if (path == "/app/api/getCalculationResults" || Files.ContainsKey(path))
            {
                Send(context, 401, "text/plain", "Unauthorized");
            }
            else if (path == "/app/sec/importMapper" && File.Exists(Path.Combine(UploadDir, Path.GetFileName(query["importFilePath"] ?? ""))))
            {
                Send(context, 200, "text/html", ImportPage(Path.Combine(UploadDir, Path.GetFileName(query["importFilePath"]))));
            }
            else
            {
                Send(context, 404, "text/plain", "Not found");
            }
        }

        private static bool Authorized(string token)
        {
            return token != null && Tokens.TryGetValue(token, out DateTime expires) && expires > DateTime.UtcNow;
        }

        private static void Send(HttpListenerContext context, int status, string contentType, string body)
        {
            Send(context, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // multipart/form-data: field name -> raw bytes (Latin-1 maps bytes to chars one to one)
        private static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string body = new StreamReader(request.InputStream, latin1).ReadToEnd();
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            Dictionary<string, byte[]> form = new Dictionary<string, byte[]>();

            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                Match name = Regex.Match(part, "name=\"([^\"]*)\"");
                if (headerEnd >= 0 && name.Success)
                    form[name.Groups[1].Value] = latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
            }
            return form;
        }

        // The materials sheet that ExcelExport.FillSheet writes: header row, one row per material, the SURFACE (gross area) row
        private static List<Dictionary<string, ICell>> ReadRows(byte[] xlsx)
        {
            ISheet sheet = new XSSFWorkbook(new MemoryStream(xlsx)).GetSheetAt(0);
            IRow header = sheet.GetRow(0);
            List<Dictionary<string, ICell>> rows = new List<Dictionary<string, ICell>>();

            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null || row.Cells.Count == 0)
                    continue;
                Dictionary<string, ICell> cells = new Dictionary<string, ICell>();
                foreach (ICell cell in row.Cells)
                {
                    string name = Formatter.FormatCellValue(header.GetCell(cell.ColumnIndex)).ToUpper();
                    if (name != "" && !cells.ContainsKey(name))
                        cells[name] = cell;
                }
                rows.Add(cells);
            }
            return rows;
        }

        private static string Text(Dictionary<string, ICell> row, string column)
        {
            return row.TryGetValue(column, out ICell cell) ? Formatter.FormatCellValue(cell) : "";
        }

        private static double Number(Dictionary<string, ICell> row, string column)
        {
            return row.TryGetValue(column, out ICell cell) && cell.CellType == CellType.Numeric ? cell.NumericCellValue : 0;
        }

        private static byte[] Calculate(byte[] xlsx)
        {
            JArray library = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "resource_dump.json")))["resources"];
            string[] columns = { "CLASS", "IFCMATERIAL", "CATEGORY", "TYPE", "USERCLASSIFICATION", "DATA_ID", "DATA_LABEL", "UNIT", "THICKNESS", "QUANTITY",
                "RESULT_ABSOLUTE", "RESULT_BY_VOLUME", "RESULT_STATUS", "WARNINGS", "INTENSITY_QUINTILE", "ABSOLUTE_SHARE_QUINTILE" };
            List<object[]> lines = new List<object[]>();

            foreach (var row in ReadRows(xlsx).Where(r => Text(r, "MATERIAL") != "" && Text(r, "CLASS") != "SURFACE"))
            {
                JToken resource = library.FirstOrDefault(r => (string)r["_id"] == Text(row, "OCLID"))
                    ?? library.FirstOrDefault(r => string.Equals((string)r["staticFullName"], Text(row, "MATERIAL"), StringComparison.OrdinalIgnoreCase));
                string unit = Text(row, "QTY_TYPE").ToLower();
                double quantity = Number(row, "QUANTITY");
                double? factor = (double?)resource?["gwpPerUnit"]?[unit];
                string warning = resource == null ? "No resource found for " + Text(row, "MATERIAL")
                    : factor == null ? "Unit " + unit + " is not allowed for " + resource["staticFullName"] : "";

                double absolute = quantity * (factor ?? 0);
                double thickness = Number(row, "THICKNESS_MM") > 0 ? Number(row, "THICKNESS_MM") : (double?)resource?["defaultThickness_mm"] ?? 0;
                double density = (double?)resource?["density"] ?? 0;
                double volume = unit == "m3" ? quantity : unit == "m2" ? quantity * thickness / 1000
                    : unit == "kg" && density > 0 ? quantity / density : unit == "ton" && density > 0 ? quantity * 1000 / density : Number(row, "VOLUME_M3");

                lines.Add(new object[] { Text(row, "CLASS"), Text(row, "MATERIAL"), Text(row, "CATEGORY"), Text(row, "TYPE"), Text(row, "USERCLASSIFICATION"),
                    (string)resource?["_id"] ?? "", (string)resource?["staticFullName"] ?? "", unit, Text(row, "THICKNESS_MM"), quantity,
                    absolute, volume > 0 ? absolute / volume : 0, warning == "" ? "SUCCESS" : "IGNORED", warning, 0, 0 });
            }

            List<object[]> success = lines.Where(l => (string)l[12] == "SUCCESS").ToList();
            SetQuintiles(success.OrderByDescending(l => (double)l[11]).ToList(), 14);
            SetQuintiles(success.OrderByDescending(l => (double)l[10]).ToList(), 15);

            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Results");
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < columns.Length; c++)
                header.CreateCell(c).SetCellValue(columns[c]);

            for (int i = 0; i < lines.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                for (int c = 0; c < columns.Length; c++)
                {
                    if (lines[i][c] is string text)
                        row.CreateCell(c).SetCellValue(text);
                    else
                        row.CreateCell(c).SetCellValue(Convert.ToDouble(lines[i][c]));
                }
            }

            MemoryStream stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        // Quintile 1 = the largest fifth of the ordered rows, as the client ranks its cached results
        private static void SetQuintiles(List<object[]> ordered, int column)
        {
            double fifth = ordered.Count / 5.0;
            for (int i = 1; i <= ordered.Count; i++)
            {
                int quintile = 1;
                while (quintile < 5 && i > Math.Round(quintile * fifth))
                    quintile++;
                ordered[i - 1][column] = quintile;
            }
        }

        private static string ImportPage(string file)
        {
            List<Dictionary<string, ICell>> rows = ReadRows(File.ReadAllBytes(file));
            string[] columns = { "CLASS", "MATERIAL", "QUANTITY", "QTY_TYPE", "THICKNESS_MM", "CATEGORY", "TYPE", "OCLID", "COMMENT" };
            StringBuilder html = new StringBuilder("<!DOCTYPE html><html><head><title>SeltaDex import</title></head><body><h1>Import " + WebUtility.HtmlEncode(Path.GetFileName(file)) + "</h1><table border=\"1\"><tr>");
            html.Append(string.Concat(columns.Select(c => "<th>" + c + "</th>"))).Append("</tr>");
            foreach (var row in rows)
                html.Append("<tr>").Append(string.Concat(columns.Select(c => "<td>" + WebUtility.HtmlEncode(Text(row, c)) + "</td>"))).Append("</tr>");
            return html.Append("</table><p>" + rows.Count + " rows</p></body></html>").ToString();
        }
    }
}
