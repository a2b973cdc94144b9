/*
 * Runs a material impact calculation in two steps and keeps a file-backed cache between them.
 * StartCalculationRequest loads the cache and checks every material against it. If all materials
 * have an entry, UpdateResults builds the results locally. Otherwise the materials are exported to
 * a workbook and uploaded, apimaterials is kept, and null is returned. A later
 * GetCalculationResult call on the same instance downloads and parses the results, stores one
 * cache entry per matching material, and writes the cache as JSON under %AppData%\SeltaDex. The
 * remaining methods handle login settings or pass download and test requests on to Http.
 */
using Newtonsoft.Json;
using SeltaDex.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SeltaDex
{
    /// <summary>
    /// SeltaDex REST API interface class
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// Read only in GetCalculationResult, where the "null stream" error is logged only when
        /// this holds a non-empty value.
        /// </summary>
        public static string Filename { get; set; }

        /// <summary>
        /// Keyed by category, class, name, type, unit and thickness. UpdateResults reads Item1 as
        /// the data id, Item2 as the data label, Item3 as the by-volume result, Item5 as the
        /// status, Item6 as the warning and Item7 as the result per unit of quantity.
        /// GetCalculationResult writes Item4 with the user classification. It is shared by every
        /// method here and may be null until a request or result call creates it.
        /// </summary>
        private Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>> dictApiCache;

        /// <summary>
        /// Set only by StartCalculationRequest when it uploads. GetCalculationResult builds cache
        /// entries from these materials, so without an earlier upload on this instance no entries
        /// are added and nothing is saved.
        /// </summary>
        private List<MaterialInfo> apimaterials;

        #region APIFunctions

        /// <summary>
        /// Starts calculation in local excel file
        /// </summary>
        /// <param name="fileName">Model filename</param>
        /// <param name="materials">Materials from Revit model</param>
        /// <param name="revitversion">Revit version used</param>
        /// <param name="pluginversion">Plugin version used</param>
        /// <param name="addPropnames">additional property names</param>
        /// <param name="grossArea">Model gross floor area (gfa)</param>
        /// <param name="thicknessUnits">Thickness unit</param>
        /// <param name="securitytoken">Security token</param>
        /// <param name="originatingsystem">originatingsystem</param>
        /// <param name="bypassCache">If true, do not get data from cache</param>
        /// <returns> Calculation results </returns>
        public IEnumerable<CalculationResult> StartCalculationRequest(string fileName, List<MaterialInfo> materials, string revitversion, string pluginversion, List<string> addPropnames, double grossArea, UnitTypes thicknessUnits, string securitytoken, string originatingsystem, bool bypassCache)
        {
            Http.getSecurityToken(securitytoken, originatingsystem); // retrieve the stored security token after login
            // Becomes true when any material has no cache entry or when bypassCache is set. It
            // selects upload instead of local computation.
            bool calculateAll = false;

            // This replaces dictApiCache only when the cache file exists. ReadCache returns null
            // for malformed JSON, so the null check that follows is needed in both cases.
            DeserializeCache();
            if (dictApiCache == null)
            {
                dictApiCache = new Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>>();
            }

            // For an empty list the check is skipped and calculateAll stays false unless
            // bypassCache is set. UpdateResults then returns an empty list and nothing is
            // uploaded.
            int countBefore = materials.Count;

            foreach (MaterialInfo material in materials)
            {
                // Runs on each material before both the cache check and the export, so both paths
                // see the materials as this call leaves them.
                material.ConvertTons();
            }

            if (countBefore > 0)
            {
                foreach (MaterialInfo mat in materials)
                {
                    // All six key fields must be equal, and thickness is compared with exact
                    // double equality. One miss forces a full upload for every material, not just
                    // the missing one. Keys stored by GetCalculationResult hold the unit
                    // upper-cased, so a hit needs mat.Unit in that form.
                    if (!dictApiCache.Keys.Any(p => p.Category == mat.Category && p.Class == mat.Class && p.Name == mat.Material && p.Type == mat.Type && p.Unit == mat.Unit && p.Thickness == mat.Thickness))
                    {
                        calculateAll = true;
                    }
                }
            }

            // Forces the upload path even when every material is already cached.
            if (bypassCache)
            {
                calculateAll = true;
            }
            
            if (calculateAll == false)
            {
                // Every material has a cache hit, so the results are computed locally and no
                // network call is made.
                return UpdateResults(materials);
            }

            else
            {
                ExcelExport excelexport = new ExcelExport();
                try
                {
                    // The upload below reads the workbook from a path built separately, as
                    // %AppData%\SeltaDex\LCA<revitversion>\<fileName>.xlsx. For example, version
                    // 2022 and file Model give ...\SeltaDex\LCA2022\Model.xlsx.
                    excelexport.FillSheet(fileName, materials, revitversion, addPropnames, grossArea, thicknessUnits);

                    string filePath = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex\\LCA" + revitversion + "\\" + fileName + ".xlsx";

                    fileName = Path.GetFileName(filePath);

                    // Results are not fetched here. The caller gets them later through
                    // GetCalculationResult, which rebuilds the same path.
                    Http.CallFileUpload(filePath, true, pluginversion, false); // Call Api call to upload file without calling result

                    this.apimaterials = materials; // Store materials for later caching

                    // Null here means the upload was made and the results are still pending. The
                    // catch path also ends in null, so a null return alone does not tell success
                    // from failure.
                    return null;
                }
                catch (Exception ex)
                {
                    // The error is shown and logged, then the method falls through to the final
                    // null return.
                    MessageBox.Show(ex.Message, "StartCalculationRequest");
                    ErrorLogger.LogError(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds results from the cache alone, in four passes: a grand total, one result per
        /// material, the percent of total, then two quintile rankings. It expects every material to
        /// have a cache hit. Without one, FirstOrDefault yields an empty pair whose Value is null,
        /// the item read throws, and the catch turns that into a null return.
        /// </summary>
        private IEnumerable<CalculationResult> UpdateResults(List<MaterialInfo> materials)
        {
            double result_byvolume; // From API
            string id_data; // From API
            string datalabel; // From API
            string resultstatus; // From API
            string warning; // From API

            // QuintileKey includes the absolute result. Add throws when an equal key is already
            // present, and the catch below turns that into a null return for the whole call.
            Dictionary<QuintileKey, double> dictAbsolute = new Dictionary<QuintileKey, double>();
            Dictionary<QuintileKey, double> dictIntensity = new Dictionary<QuintileKey, double>();
            
            // Sums the per-unit factor times quantity for every material, IGNORED ones included.
            // Those are cached with zero factors, so they add nothing.
            double totalresult = 0;

            try
            {
                List<CalculationResult> results = new List<CalculationResult>();

                dictAbsolute = new Dictionary<QuintileKey, double>();
                dictIntensity = new Dictionary<QuintileKey, double>();

                // Calculate sum for total first
                foreach (MaterialInfo mat in materials)
                {
                    var apicacheresult = dictApiCache.FirstOrDefault(p => p.Key.Category == mat.Category && p.Key.Class == mat.Class && p.Key.Name == mat.Material && p.Key.Type == mat.Type && p.Key.Unit == mat.Unit && p.Key.Thickness == mat.Thickness);
                    // For example, a factor of 0.5 per unit and a quantity of 20 add 10 to the
                    // total.
                    double a = apicacheresult.Value.Item7 * mat.Quantity; // result_byvolume per unit multiply by revit quantity
                    totalresult += a;
                }

                // Then calculate per material basis
                foreach (MaterialInfo mat in materials)
                {
                    // The same six-field lookup as the total pass, repeated so each result reads
                    // its own cached values.
                    var apicacheresult = dictApiCache.FirstOrDefault(p => p.Key.Category == mat.Category && p.Key.Class == mat.Class && p.Key.Name == mat.Material && p.Key.Type == mat.Type && p.Key.Unit == mat.Unit && p.Key.Thickness == mat.Thickness);
                    id_data = apicacheresult.Value.Item1;
                    datalabel = apicacheresult.Value.Item2;
                    result_byvolume = apicacheresult.Value.Item3;
                    resultstatus = apicacheresult.Value.Item5;
                    warning = apicacheresult.Value.Item6;
                    // Item7 is multiplied by the current quantity below. Item3 is used as cached,
                    // because the by-volume intensity does not scale with quantity.
                    double result_byunit = apicacheresult.Value.Item7;

                    string ifc_material = mat.Material;
                    string ifc_category = mat.Category;
                    string revit_family = mat.Family;
                    string ifc_type = mat.Type;
                    string ifc_class = mat.Class;
                    string ifc_unit = mat.Unit.ToLower();
                    double thickness = mat.Thickness;
                    double result_v = result_byvolume;
                    double result_a = result_byunit * mat.Quantity;
                    bool isValidThickness = mat.IsValidThickness;
                    // These placeholders are filled in after all results exist. Quintiles stay 0
                    // for any result that is not ranked.
                    double percent = 0;
                    int iq = 0;
                    int aq = 0;
                    string resourceId = mat.ResourceId;
                    bool composite = mat.Composite;
                    string user_classification = mat.UserClassification;

                    // For quintile calculation
                    if (resultstatus != "IGNORED")
                    {
                        // Only results that are not IGNORED take part in quintile ranking. IGNORED
                        // results keep quintile 0 but still appear in the list.
                        dictAbsolute.Add(new QuintileKey(ifc_category, ifc_class, ifc_material, ifc_type, ifc_unit, thickness, result_a), result_a);
                        dictIntensity.Add(new QuintileKey(ifc_category, ifc_class, ifc_material, ifc_type, ifc_unit, thickness, result_a), result_v);
                    }

                    // Category and thickness come from the material, not from the cache key. User
                    // classification also comes from the material, even though Item4 of the cache
                    // holds one.
                    results.Add(new CalculationResult()
                    {
                        Category = ifc_category,
                        Class = ifc_class,
                        Type = ifc_type,
                        IFCMaterial = ifc_material,
                        Unit = ifc_unit,
                        ResultStatus = resultstatus,
                        ResultAbsolute = result_a,
                        ResultByVolume = result_v,
                        IdData = id_data,
                        DataLabel = datalabel,
                        PercentOfTotal = percent,
                        IntensityQuintile = iq,
                        AbsoluteShareQuintile = aq,
                        Warning = warning,
                        IsValidThickness = isValidThickness,
                        Thickness = thickness,
                        UserClassification = user_classification
                    });
                }

                foreach (CalculationResult calcresult in results)
                {
                    // For example, 10 of a total of 40 gives 25.0. A zero total does not throw,
                    // because double division yields NaN or infinity instead.
                    calcresult.PercentOfTotal = Math.Round(calcresult.ResultAbsolute / totalresult * 100, 1);
                }

                // Sort dicts by descending
                dictAbsolute = dictAbsolute.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                // The ranking below uses i as a 1-based position in the descending order, compared
                // against rounded multiples of count / 5.
                int i = 1;
                // For example, 7 entries give 1.4 per quintile, with bounds Round(1.4)=1,
                // Round(2.8)=3, Round(4.2)=4 and Round(5.6)=6. Positions then map as 1→Q1, 2–3→Q2,
                // 4→Q3, 5–6→Q4, 7→Q5. Math.Round rounds halves to even, so 2.5 becomes 2.
                double itemsPerQuintile = dictAbsolute.Count / 5.0;

                // Then save quintile values to quintile results
                foreach (var item in dictAbsolute)
                {
                    // The result is matched by class, material, type, unit and absolute value, not
                    // by category or thickness. When two results agree on those fields, both keys
                    // find the first one, so the second keeps quintile 0 and the first is set
                    // twice.
                    var result = results.FirstOrDefault(p => p.Class == item.Key.Class &&
                            p.IFCMaterial == item.Key.Name && p.Type == item.Key.Type &&
                                p.Unit == item.Key.Unit && p.ResultAbsolute == item.Key.Absolute);
                    if (result != null)
                    {
                        // Math.Max keeps position 1 in Q1 when fewer than three entries round the
                        // bound down to 0. With two entries, for example, the positions land in Q1
                        // and Q4.
                        if (i <= Math.Max(1, Math.Round(itemsPerQuintile)))
                            result.AbsoluteShareQuintile = 1;
                        else if (i > Math.Round(itemsPerQuintile) && i <= Math.Round(2 * itemsPerQuintile))
                            result.AbsoluteShareQuintile = 2;
                        else if (i > Math.Round(2 * itemsPerQuintile) && i <= Math.Round(3 * itemsPerQuintile))
                            result.AbsoluteShareQuintile = 3;
                        else if (i > Math.Round(3 * itemsPerQuintile) && i <= Math.Round(4 * itemsPerQuintile))
                            result.AbsoluteShareQuintile = 4;
                        else
                            result.AbsoluteShareQuintile = 5;
                    }
                    // The position advances even when no result matched, so gaps still shift later
                    // entries into higher quintiles.
                    i++;
                }

                // The intensity ranking orders by the by-volume value. The lookup still matches on
                // the key's absolute value, since each key was built with result_a.
                dictIntensity = dictIntensity.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                i = 1;
                itemsPerQuintile = dictIntensity.Count / 5.0;
                foreach (var item in dictIntensity)
                {
                    var result = results.FirstOrDefault(p => p.Class == item.Key.Class &&
                            p.IFCMaterial == item.Key.Name && p.Type == item.Key.Type &&
                                p.Unit == item.Key.Unit && p.ResultAbsolute == item.Key.Absolute);
                    if (result != null)
                    {
                        if (i <= Math.Max(1, Math.Round(itemsPerQuintile)))
                            result.IntensityQuintile = 1;
                        else if (i > Math.Round(itemsPerQuintile) && i <= Math.Round(2 * itemsPerQuintile))
                            result.IntensityQuintile = 2;
                        else if (i > Math.Round(2 * itemsPerQuintile) && i <= Math.Round(3 * itemsPerQuintile))
                            result.IntensityQuintile = 3;
                        else if (i > Math.Round(3 * itemsPerQuintile) && i <= Math.Round(4 * itemsPerQuintile))
                            result.IntensityQuintile = 4;
                        else
                            result.IntensityQuintile = 5;
                    }

                    i++;
                }

                return results;
            }

            catch (Exception ex)
            {
                // Any failure in the passes above ends here. It is shown but not logged, and the
                // caller gets null instead of partial results.
                MessageBox.Show(ex.Message, "UpdateResultFromCache");
                return null;
            }
        }

        /// <summary>
        /// Returns results from online API in array
        /// </summary>
        /// <param name="fileName">filename in API</param>
        /// <param name="revitversion">revit version</param>
        /// <param name="pluginversion">plugin version</param>
        /// <param name="securitytoken">Login token</param>
        /// <returns> Calculation results or null if none </returns>
        public IEnumerable<CalculationResult> GetCalculationResult(string fileName, string revitversion, string pluginversion, string securitytoken)
        {
            // Check that we are logged in, this also sets the required security token
            Http.getSecurityToken(securitytoken, "");

            // This rebuilds the path scheme used by StartCalculationRequest, so fileName and
            // revitversion must match the values used for the upload.
            string filePath = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex\\LCA" + revitversion + "\\" + fileName + ".xlsx";
            fileName = Path.GetFileName(filePath);
            Stream results = Http.GetResultsHttpTask(filePath, fileName, revitversion, pluginversion);

            if (results != null)
            {
                ExcelImport excelimport = new ExcelImport();
                // The parsed results are returned as they are. The cache filling below only
                // decides what later StartCalculationRequest calls can answer locally.
                IEnumerable<CalculationResult> calculation_results = excelimport.GetCalculationResults(results);

                // Add to global cache
                if (dictApiCache == null)
                {
                    dictApiCache = new Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>>();
                }

                // This is null unless this instance uploaded through StartCalculationRequest. In
                // that case nothing is cached and the cache file is not rewritten.
                if (this.apimaterials != null)
                {
                    // Materials that share class, resource id, unit and thickness are handled
                    // once. A later material with a different name but the same four values adds
                    // no entries under its own name.
                    List<Tuple<string, string, string, double>> added = new List<Tuple<string, string, string, double>>();

                    foreach (MaterialInfo material in this.apimaterials)
                    {
                        if (!added.Any(m => m.Item1 == material.Class && m.Item2 == material.ResourceId && m.Item3 == material.Unit && m.Item4 == material.Thickness))
                        {
                            added.Add(new Tuple<string, string, string, double>(material.Class, material.ResourceId, material.Unit, material.Thickness));

                            // A result matches on an exact id or a case-insensitive material name,
                            // and also needs a case-insensitive unit and class plus an exactly
                            // equal thickness. One result can therefore match several materials.
                            IEnumerable<CalculationResult> filtered_results = calculation_results.Where(r => r.IdData.Equals(material.ResourceId) || r.IFCMaterial.Equals(material.Material, StringComparison.InvariantCultureIgnoreCase))
                                .Where(r => r.Unit.Equals(material.Unit, StringComparison.InvariantCultureIgnoreCase))
                                .Where(r => r.Class.Equals(material.Class, StringComparison.InvariantCultureIgnoreCase))
                                .Where(r => r.Thickness == material.Thickness);

                            foreach (CalculationResult result in filtered_results.ToList())
                            { // API gives results also for materials that were not requested for some reason
                                string category1 = result.Category;
                                // The key mixes sources: class and name come from the material,
                                // while category, type, unit and thickness come from the result.
                                // The unit is upper-cased, so later lookups must present it
                                // upper-cased too.
                                string class1 = material.Class;
                                string material1 = material.Material;
                                string type1 = result.Type;
                                string unit1 = result.Unit.ToUpper();
                                double thickness1 = result.Thickness;

                                // Save to dictionary
                                double result_volume = result.ResultByVolume;
                                double result_absolute = result.ResultAbsolute;
                                // The Revit quantity is used below to turn the absolute result
                                // into a per-unit factor.
                                double quantity = material.Quantity; // quantity in Revit
                                string datalabel = result.DataLabel;
                                string id_data = result.IdData;
                                string user_classification = result.UserClassification;
                                string resultstatus = result.ResultStatus;
                                string warning = result.Warning;
                                
                                // IGNORED results are cached with zero numbers, so a later request
                                // finds a hit and adds nothing to the totals.
                                if (resultstatus == "IGNORED")
                                {
                                    CacheKey key = new CacheKey(category1, class1, material1, type1, unit1, thickness1);

                                    // Unlike the check in the other branch, this one ignores
                                    // category. An entry with the same other five fields under any
                                    // category blocks the insert.
                                    if (!dictApiCache.Keys.Any(p => p.Class == class1 && p.Name == material1 && p.Type == type1 && p.Unit == unit1 && p.Thickness == thickness1))
                                    {
                                        double dbVolume = 0;
                                        // In these zero entries a new Guid string fills Item1 and
                                        // "none" fills Item2.
                                        string dataLabel = Guid.NewGuid().ToString();
                                        string idData = "none";
                                        dictApiCache.Add(key, new Tuple<string, string, double, string, string, string, double>(dataLabel, idData, dbVolume, string.Empty, resultstatus, warning, dbVolume));
                                    }
                                }
                                else
                                {
                                    CacheKey key = new CacheKey(category1, class1, material1, type1, unit1, thickness1);

                                    if (!dictApiCache.Keys.Any(p => p.Category == category1 && p.Class == class1 && p.Name == material1 && p.Type == type1 && p.Unit == unit1 && p.Thickness == thickness1))
                                    {
                                        // A blank data id is stored like an IGNORED result, with
                                        // zero values and a generated label.
                                        if (id_data.Trim() != "")
                                        {
                                            double dbVolume = result_volume;
                                            // For example, an absolute result of 120 for a
                                            // quantity of 40 stores 3, and UpdateResults later
                                            // multiplies it by the new quantity. A zero quantity
                                            // gives infinity or NaN instead of throwing.
                                            double dbUnit = result_absolute / quantity;
                                            dictApiCache.Add(key, new Tuple<string, string, double, string, string, string, double>(id_data, datalabel, dbVolume, user_classification, resultstatus, warning, dbUnit));
                                        }
                                        else
                                        {
                                            double dbVolume = 0;
                                            string dataLabel = Guid.NewGuid().ToString();
                                            string idData = "none";
                                            dictApiCache.Add(key, new Tuple<string, string, double, string, string, string, double>(dataLabel, idData, dbVolume, string.Empty, resultstatus, warning, dbVolume));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    // The cache is written once, after all materials have been processed.
                    // SerializeCache swallows any failure, so a failed save goes unreported.
                    SerializeCache();

                }
                return calculation_results;
            }

            else
            {
                // The message is always shown, but the error is logged only when the static
                // Filename is set.
                MessageBox.Show("Stream from results was Null");
                if (String.IsNullOrEmpty(Interface.Filename) == false)
                {
                    ErrorLogger.LogError("Stream from results was Null", "SeltaDex.Interface.GetCalculationResult(string fileName, string revitversion, string pluginversion, string securitytoken)");
                }
            }

            return null;
        }

        public string GetLicense()
        {
            return null;
        }

        public void ReleaseLicense()
        {
        }

        #endregion APIFunctions

        #region Cache

        /// <summary>
        /// Serializes the API cache so it can be read back
        /// </summary>
        private void SerializeCache()
        {
            try
            {
                // Removing before adding keeps exactly one registration of this instance's
                // handler, however many times the cache is saved or loaded. Removing a handler
                // that was never added does nothing.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                
                string directory = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex";
                // Creates the folder if it is missing and does nothing if it exists.
                Directory.CreateDirectory(directory);

                // The file holds JSON text from WriteCache despite its .bin name. Any failure is
                // swallowed, and the in-memory cache stays unchanged.
                WriteCache(directory + "\\cache.bin", dictApiCache);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deserializes the API cache
        /// </summary>
        private void DeserializeCache()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

                string directory = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex";
                Directory.CreateDirectory(directory);

                string path = directory + "\\cache.bin";
                
                // When there is no file, dictApiCache keeps whatever it already held, which may be
                // null.
                if (File.Exists(path))
                {
                    // This can set the cache to null when the file is not valid JSON for the entry
                    // list.
                    dictApiCache = ReadCache(path);
                }
            }
            catch (Exception ex)
            {
                // The error is shown with its stack trace, and the cache keeps its previous value.
                MessageBox.Show("Error in Deserialize cache: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces this instance's cache with the file's contents. It returns null when the file
        /// is missing, and ReadCache also yields null for malformed JSON.
        /// </summary>
        public Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>> TestGetCache(string path)
        {
            if (File.Exists(path))
            {
                dictApiCache = ReadCache(path);

                return dictApiCache;
            }

            return null;
        }

        /// <summary>
        /// Resets the API cache (cleans it)
        /// </summary>
        /// <param name="path">path to file that is to be created/cleaned</param>
        public void ResetCache(string path)
        {
            // Both the in-memory cache and the file at path become empty. The file is written as
            // an empty JSON array.
            dictApiCache = new Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>>();
            WriteCache(path, dictApiCache);
        }

        /// <summary>
        /// Writes the cache entries to a JSON file
        /// </summary>
        private static void WriteCache(string path, Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>> cache)
        {
            // Json.NET would write a dictionary's keys as strings, so each pair is flattened into
            // one CacheEntry holding the six key fields and the seven value items, and can be read
            // back without loss.
            List<CacheEntry> entries = cache.Select(p => new CacheEntry
            {
                Category = p.Key.Category,
                Class = p.Key.Class,
                Name = p.Key.Name,
                Type = p.Key.Type,
                Unit = p.Key.Unit,
                Thickness = p.Key.Thickness,
                Item1 = p.Value.Item1,
                Item2 = p.Value.Item2,
                Item3 = p.Value.Item3,
                Item4 = p.Value.Item4,
                Item5 = p.Value.Item5,
                Item6 = p.Value.Item6,
                Item7 = p.Value.Item7
            }).ToList();

            // The whole file is overwritten on each call, and IO errors propagate to the caller.
            File.WriteAllText(path, JsonConvert.SerializeObject(entries));
        }

        /// <summary>
        /// Reads the cache entries from a JSON file, null if the file is not readable as such
        /// </summary>
        private static Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>> ReadCache(string path)
        {
            List<CacheEntry> entries;
            try
            {
                // Only JSON errors become a null return. File read errors propagate, which
                // DeserializeCache catches and TestGetCache does not.
                entries = JsonConvert.DeserializeObject<List<CacheEntry>>(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                return null;
            }

            Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>> cache = new Dictionary<CacheKey, Tuple<string, string, double, string, string, string, double>>();
            // A file whose content deserializes to null gives an empty cache instead of null.
            if (entries != null)
            {
                foreach (CacheEntry entry in entries)
                {
                    // Indexer assignment means an entry whose key equals an earlier one replaces
                    // it instead of throwing.
                    cache[new CacheKey(entry.Category, entry.Class, entry.Name, entry.Type, entry.Unit, entry.Thickness)] =
                        new Tuple<string, string, double, string, string, string, double>(entry.Item1, entry.Item2, entry.Item3, entry.Item4, entry.Item5, entry.Item6, entry.Item7);
                }
            }

            return cache;
        }

        /// <summary>
        /// This is the on-disk shape of one cache pair. The property names are the JSON names in
        /// the file, so renaming any of them stops existing cache files from loading that value.
        /// </summary>
        private sealed class CacheEntry
        {
            public string Category { get; set; }
            public string Class { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public string Unit { get; set; }
            public double Thickness { get; set; }
            public string Item1 { get; set; }
            public string Item2 { get; set; }
            public double Item3 { get; set; }
            public string Item4 { get; set; }
            public string Item5 { get; set; }
            public string Item6 { get; set; }
            public double Item7 { get; set; }
        }

        #endregion Cache

        #region Unused

        /// <summary>
        /// Starts calculation on cloud to initially save file to cloud
        /// </summary>
        /// <param name="fileName">Model filename</param>
        /// <param name="materials">Materials from Revit model</param>
        /// <param name="revitversion">Revit version used</param>
        /// <param name="pluginversion">Plugin version used</param>
        /// <param name="addPropnames">additional property names</param>
        /// <param name="grossArea">Model gross floor area (gfa)</param>
        /// <param name="thicknessUnits">Thickness unit</param>
        /// <param name="securitytoken">Security token</param>
        /// <param name="originatingsystem">originatingsystem</param>
        /// <returns> httpresponse </returns>
        public string StartCalculationOnWeb(string fileName, List<MaterialInfo> materials, string revitversion, string pluginversion, List<string> addPropnames, double grossArea, UnitTypes thicknessUnits, string securitytoken, string originatingsystem)
        {
            Http.getSecurityToken(securitytoken, originatingsystem); // retrieve the stored security token after login
            ExcelExport excelexport = new ExcelExport();

            // Same preparation as StartCalculationRequest, but without any cache check, so every
            // call exports and uploads.
            foreach (MaterialInfo material in materials)
            {
                material.ConvertTons();
            }

            try
            {
                excelexport.FillSheet(fileName, materials, revitversion, addPropnames, grossArea, thicknessUnits);

                string filePath = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex\\LCA" + revitversion + "\\" + fileName + ".xlsx";
                fileName = Path.GetFileName(filePath);

                // Returns whatever response text Http gives. Any exception becomes the string
                // "error" after a message box.
                return Http.startHttpTask(filePath, fileName, revitversion, pluginversion); // Call Api
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cloud");
                return "error";
            }
        }

        /// <summary>
        /// Uploads a file and writes the returned results to an Excel file beside it
        /// </summary>
        /// <param name="filePath">File to upload</param>
        /// <param name="revitVersion">Revit version</param>
        /// <param name="pluginVersion">Plugin version</param>
        public void TestWriteExcel(string filePath, string revitVersion, string pluginVersion)
        {
            string fileName = Path.GetFileName(filePath);
            // Uploads the given file, then fetches results for that same path instead of the
            // %AppData% path used elsewhere.
            Http.CallFileUpload(filePath, true, pluginVersion, false);
            Stream results = Http.GetResultsHttpTask(filePath, fileName, revitVersion, pluginVersion);

            if (results != null)
            {
                // The results are written as results.xls in the uploaded file's folder.
                filePath = Path.GetDirectoryName(filePath) + "\\results.xls";
                ExcelImport excelimport = new ExcelImport();
                excelimport.WriteExcel(results, filePath);
            }
        }
        
        /// <summary>
        /// Gets calculation results. Only suitable when calculations are ready! Otherwise returns null.
        /// </summary>
        /// <param name="filePath">Path to file that was uploaded</param>
        /// <param name="revitversion">Revit version</param>
        /// <param name="pluginversion">Plugin version</param>
        /// <returns> Calculation results</returns>
        public IEnumerable<CalculationResult> TestGetResults(string filePath, string revitversion, string pluginversion)
        {
            string fileName = Path.GetFileName(filePath);

            // The upload uses the given path, but the results are requested for a path rebuilt
            // under %AppData% from the uploaded file's name.
            Http.CallFileUpload(filePath, true, pluginversion, false); // Call Api call to upload file without calling result

            filePath = Environment.ExpandEnvironmentVariables("%Appdata%") + "\\SeltaDex\\LCA" + revitversion + "\\" + fileName + ".xlsx";
            fileName = Path.GetFileName(filePath);
            Stream results = Http.GetResultsHttpTask(filePath, fileName, revitversion, pluginversion);

            if (results != null)
            {
                ExcelImport excelimport = new ExcelImport();
                return excelimport.GetCalculationResults(results);
            }

            return null;
        }

        #endregion Unused

        #region Other

        /// <summary>
        /// Logs in to SeltaDex (Api)
        /// </summary>
        /// <param name="username">Username/Email</param>
        /// <param name="password">Password</param>
        /// <returns> Api-User </returns>
        public User ApiLogin(string username, string password)
        {
            User user = Http.Login(username, password);
            
            // A failed login clears the stored key and sets the expiry to DateTime.MinValue, so no
            // earlier session stays in the settings.
            if (user == null)
            {
                Properties.Settings.Default.key = String.Empty;
                Properties.Settings.Default.expired = DateTime.MinValue;
                Properties.Settings.Default.Save();

                return null;
            }
            
            // Only a successful login reaches this point, and the user persists itself.
            user.Save();

            return user;
        }

        /// <summary>
        /// Logout from SeltaDex (API)
        /// </summary>
        /// <returns>Null</returns>
        public User ApiLogout()
        {
            // Login is called with empty credentials and its result is ignored. The settings are
            // then cleared the same way as after a failed login, and the method always returns
            // null.
            Http.Login(String.Empty, String.Empty);
            Properties.Settings.Default.key = String.Empty;
            Properties.Settings.Default.expired = DateTime.MinValue;
            Properties.Settings.Default.Save();

            return null;
        }

        /// <summary>
        /// Downloads json library 
        /// </summary>
        /// <param name="filePath">path to save to</param>
        /// <param name="tempPath">path to file</param>
        /// <param name="securitytoken">api token</param>
        /// <returns> -1 if error, 0 if unsuccessfull, 1 if successfull </returns>
        public int UpdateResourceLibrary(string filePath, string tempPath, string securitytoken)
        {
            Http.getSecurityToken(securitytoken, ""); // retrieve the stored security token after login

            // Download from backend
            try
            {
                // Exceptions are turned into 0 after a message box, so -1 can only come from the
                // value Http returns.
                return Http.GetResourceLibrary(filePath, tempPath);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Updates material table
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="securitytoken">api token</param>
        /// <returns> true if success, false if not_found </returns>
        public bool UpdateMaterials(string filePath, string securitytoken)
        {
            // There is no try block here, so any exception from the download reaches the caller.
            Http.getSecurityToken(securitytoken, ""); // retrieve the stored security token after login

            // Download from backend
            return Http.RefreshMaterials(filePath);
        }

        /// <summary>
        /// Update benchmark table
        /// </summary>
        /// <param name="filePath">Path to benchmark text file</param>
        /// <param name="securitytoken">Api token</param>
        /// <returns> true if success, false if not_found </returns>
        public bool UpdateBenchmarks(string filePath, string securitytoken)
        {
            // Like UpdateMaterials, this has no exception handling of its own.
            Http.getSecurityToken(securitytoken, ""); // retrieve the stored security token after login

            // Download from backend
            return Http.RefreshBenchmarks(filePath);
        }

        /// <summary>
        /// Update benchmark table
        /// </summary>
        /// <param name="filePath">Path to benchmark text file</param>
        /// <param name="securitytoken">Api token</param>
        /// <returns> true if success, false if not_found </returns>
        public bool UpdateBenchmarks2(string filePath, string securitytoken)
        {
            // This matches UpdateBenchmarks but forwards to RefreshBenchmarks2.
            Http.getSecurityToken(securitytoken, ""); // retrieve the stored security token after login

            // Download from backend
            return Http.RefreshBenchmarks2(filePath);
        }

        public string TestLcaProfile(string matid, string pluginversion)
        {
            // Passes the id and plugin version straight through and returns Http's result
            // unchanged.
            return Http.GetMaterialLink(matid, pluginversion);
        }

        public void TestWriteAll(string filePath, string revitVersion, string pluginVersion)
        {
            string fileName = Path.GetFileName(filePath);
            // Same flow as TestWriteExcel, but the results go to resultsall.xls beside the
            // uploaded file.
            Http.CallFileUpload(filePath, true, pluginVersion, false);
            Stream results = Http.GetResultsHttpTask(filePath, fileName, revitVersion, pluginVersion);

            if (results != null)
            {
                filePath = Path.GetDirectoryName(filePath) + "\\resultsall.xls";
                ExcelImport excelimport = new ExcelImport();
                excelimport.WriteExcel(results, filePath);
            }
        }
        #endregion Other

        #region Helpers

        /// <summary>
        /// Answers a failed assembly load with an already loaded assembly of the same simple name,
        /// ignoring version, culture and key. It returns null when none is loaded, and the load
        /// then fails as before.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            System.Reflection.Assembly MyAssembly = null;
            // The simple name is the text before the first comma of the full display name.
            string shortName = args.Name.Split(',')[0];

            // Are we able to found assembly inside this appdomain
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                if (shortName == asm.FullName.Split(',')[0])
                {
                    // yes we resolved assembly 
                    MyAssembly = asm;
                    // The first loaded assembly with that name is used, even when several are
                    // loaded.
                    break;
                }
            return MyAssembly;
        }

        #endregion Helpers
    }
}
