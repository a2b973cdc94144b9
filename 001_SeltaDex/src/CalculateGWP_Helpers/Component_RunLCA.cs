/*
 * Sends construction material quantities to a remote calculation service and maps the returned
 * per-material results back onto the components as absolute totals, per-volume intensities,
 * percentage shares and quintile rankings. GetCO2Results checks the login, converts every
 * component to SI and merges their elements into grouped MaterialInfo records through
 * GetMaterials. It then requests a calculation, falling back to fetching a stored result, and
 * hands the results to GetResults. GetCO2ResultsFromWeb sends ungrouped records to start a web
 * calculation instead. The component list is changed in place, and problems are reported by
 * appending text to the caller's message list and returning 0.
 */
using Grasshopper.Kernel.Types;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaDex.HelperLibraries
{
    public static class Component_RunLCA
    {
        /// <summary>
        /// Returns the sum of all component results, or 0 with a message appended if the login
        /// check fails, a server error is flagged, both result calls return null, an exception is
        /// thrown, or GetResults reports any material problem. In that last case the components
        /// have already been updated even though 0 is returned.
        /// </summary>
        public static double GetCO2Results(ref List<Construction> components, ref List<string> msg_list)
        {
            string serverError = "";

            if(!Server.CheckLogin(out serverError))
            {
                msg_list.Add(serverError);
                return 0;
            }

            IEnumerable<CalculationResult> results = null;

            try
            {
                foreach (Construction comp in components)
                {
                    // Components are converted in place before the materials are built, so the
                    // quantities sent and the later matching in GetResults and SameThickness all
                    // work in SI units.
                    comp.ToSI();
                }

                string consumerId = "SeltaDex_Grasshopper";
                // Grouping merges elements that share class, resource id, unit, thickness and
                // comment into one record with a summed quantity, so each distinct combination is
                // sent once.
                List<MaterialInfo> materials = components.GetMaterials(true);

                // A non-empty server error string stops the run before any calculation request is
                // made.
                if (Server.ServerError != "")
                {
                    msg_list.Add(Server.ServerError);
                    return 0;
                }

                bool returnCached = false;

                // The request is sent in SI, because ToSI has already run, with a gross area of 0
                // and returnCached false.
                results = Server.API.StartCalculationRequest(consumerId, materials, "Grasshopper", "1.2", new List<string>(), 0, UnitTypes.SI, Server.SecurityToken, Server.OriginatingSystem, returnCached);


                if (results == null)
                {
                    // A null start result falls back to fetching the result stored for the same
                    // consumer id, system name and version.
                    results = Server.API.GetCalculationResult(consumerId, "Grasshopper", "1.2", Server.SecurityToken);

                    if (results == null)
                    {
                        msg_list.Add("No results retrieved from the server");
                        ErrorLogger.LogError("No results retrieved from the server", "GetCO2Results(ref List < Construction > components, ref List<string> msg_list)");
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                msg_list.Add(e.Message);
                return 0;
            }

            List<string> msg = new List<string>();
            // A separate list is used so that only the messages raised while mapping results
            // decide whether the total is discarded.
            double ghgPotentialValue = GetResults(results, ref components, ref msg);

            if (msg.Count > 0)
            {
                msg_list.AddRange(msg);
                return 0;
            }

            return ghgPotentialValue;
        }

        /// <summary>
        /// Sends ungrouped materials without first calling ToSI, and takes the unit system from the
        /// first component alone. The server error is checked before the empty-list check, and the
        /// method returns 0 on every path.
        /// </summary>
        public static double GetCO2ResultsFromWeb(ref List<Construction> components, double gross_area, ref List<string> msg_list)
        {
            string consumerId = "SeltaDex_Grasshopper";
            List<MaterialInfo> materials = components.GetMaterials();

            if (Server.ServerError != "")
            {
                msg_list.Add(Server.ServerError);
                return 0;
            }

            if (components.Count == 0)
                return 0; 

            if (components[0].UnitTypes == UnitTypes.SI)
            {
                Server.API.StartCalculationOnWeb(consumerId, materials, "Grasshopper", "1.2", new List<string>(), gross_area, UnitTypes.SI, Server.SecurityToken, Server.OriginatingSystem);
            }
            else
            {
                Server.API.StartCalculationOnWeb(consumerId, materials, "Grasshopper", "1.2", new List<string>(), gross_area, UnitTypes.Imperial, Server.SecurityToken, Server.OriginatingSystem);
            }

            return 0; 
        }

        /// <summary>
        /// Flattens every element of every component into MaterialInfo records. Tons become kg
        /// before the key is built, so 2 ton and 500 kg of the same resource, class, thickness and
        /// comment share a key and group into 2500 kg. When grouped, a record keeps the component
        /// and element indices of the first element that created it.
        /// </summary>
        private static List<MaterialInfo> GetMaterials(this List<Construction> components, bool group = false)
        {
            List<MaterialInfo> materials = new List<MaterialInfo>();
            Dictionary<string, MaterialInfo> groupedMaterials = new Dictionary<string, MaterialInfo>(); 

            for (int i = 0; i < components.Count; i++)
            {
                for (int j = 0; j < components[i].Elements.Count; j++)
                {
                    string units = components[i].Elements[j].Units;
                    double quantity = components[i].Elements[j].Quantity;

                    if (units == "ton")
                    {
                        units = "kg";
                        quantity = quantity * 1000;
                    }
                  
                    string key = components[i].Class + "_" + components[i].Elements[j].Resource.Id + "_" + units + "_" + components[i].Elements[j].Thickness.ToString() + "_" + components[i].Comment;

                    if (group && groupedMaterials.ContainsKey(key))
                    {
                        groupedMaterials[key].Quantity = groupedMaterials[key].Quantity + quantity;
                    }
                    else
                    {
                        // The constructor takes the element index and then the component index.
                        MaterialInfo material = new MaterialInfo(j, i);

                        material.Material = components[i].Elements[j].Resource.FullName;
                        material.ResourceId = components[i].Elements[j].Resource.Id;
                        material.Quantity = quantity;
                        material.Unit = units;

                        // Imperial thickness keeps the inch value in ThicknessIn and stores whole
                        // millimetres in Thickness, for example 6 in times 25.4 is 152.4, which
                        // becomes 152.
                        if (components[i].UnitTypes == UnitTypes.SI)
                        {
                            material.Thickness = components[i].Elements[j].Thickness;
                        }
                        else if (components[i].UnitTypes == UnitTypes.Imperial)
                        {
                            material.ThicknessIn = components[i].Elements[j].Thickness;
                            material.Thickness = Math.Round(components[i].Elements[j].Thickness * 25.4);
                        }

                        material.Class = components[i].Class;
                        material.Category = components[i].Class;
                        material.Type = components[i].Elements[j].Resource.Type;
                        material.Comment = components[i].Comment;

                        // Grouped records receive their quantity fields only after every merge has
                        // finished, in the loop below, so those fields hold the summed quantity.
                        if (group)
                        {
                            groupedMaterials.Add(key, material);
                        }
                        else
                        {
                            AssignQuantityForCache(material);
                            materials.Add(material);
                        }
                    }
                }
            }

            if (group)
            {
                foreach(MaterialInfo material in groupedMaterials.Values)
                {
                    AssignQuantityForCache(material);
                }

                materials = groupedMaterials.Values.ToList();
            }

            return materials;
        }

        /// <summary>
        /// Lowercases the unit, copies Quantity into the field that matches the unit, and stores
        /// the unit in upper case. A unit outside the six cases stays lowercased and no field is
        /// set. Pcs and Mass are truncated to int, so 2.7 kg gives a Mass of 2.
        /// </summary>
        private static void AssignQuantityForCache(this MaterialInfo material)
        {  
            material.Unit = material.Unit.ToLower();

            switch (material.Unit)
            {
                case "m3":                  
                    material.Volume = material.Quantity;
                    material.Unit = "M3"; 
                    break;
                case "m2":                       
                    material.Area = material.Quantity;
                    material.Unit = "M2";                  
                    break;               
                case "m":                  
                    material.Length = material.Quantity;
                    material.Unit = "M"; 
                    break;
                case "unit":                    
                    material.Pcs = (int) material.Quantity;
                    material.Unit = "UNIT"; 
                    break;
                case "kg":                 
                    material.Mass = (int) material.Quantity;
                    material.Unit = "KG"; 
                    break;
                // GetMaterials has already turned tons into kg before it calls this method.
                case "ton":                    
                    material.Quantity = material.Quantity * 1000;
                    material.Mass = (int) material.Quantity;
                    material.Unit = "KG";                  
                    break;
            }
        }

        /// <summary>
        /// Works in three passes: it derives a per-unit rate for each result, builds each
        /// component's totals from those rates, and then ranks groups of components into quintiles.
        /// The results are enumerated several times.
        /// </summary>
        private static double GetResults(IEnumerable<CalculationResult> results, ref List<Construction> components, ref List<string> msg)
        {
            foreach (CalculationResult r in results)
            {
                // Finds every element, across all components of the result's class, that matches
                // the result's resource id, unit (a ton element matches a kg result) and
                // thickness.
                List<Material> materials = components.Where(a => a.Class == r.Class).SelectMany(c => c.Elements).Where(e => e.Resource.Id == r.IdData && (e.Units == r.Unit || (e.Units == "ton" && r.Unit == "kg")) && r.SameThickness(e)).ToList();

                if (materials.Any())
                {
                    double materialQuantity = 0;

                    foreach (Material m in materials)
                    {
                        int quantityMultiplier = (m.Units == "ton") ? 1000 : 1;
                        materialQuantity += (m.Quantity * quantityMultiplier);
                    }

                    if (materialQuantity > 0)
                    {
                        // The rate is the result's absolute value divided by the summed matching
                        // quantity with tons scaled by 1000. For example, 500 over elements of 2
                        // ton and 1000 kg is 500 / 3000, about 0.167 per kg. A result with no
                        // matching elements keeps its ResultByUnit unchanged.
                        r.ResultByUnit = r.ResultAbsolute / materialQuantity;
                    }
                    else
                    {
                        r.ResultByUnit = 0;
                    }
                }

            }

            // Index is reset to the list position and earlier results are cleared before the sums
            // are rebuilt.
            for (int idx = 0; idx < components.Count; idx++)
            {
                components[idx].Index = idx;
                components[idx].ClearResults();

                bool validResult = true;
                double gross_volume = 0; 

                for (int j = 0; j < components[idx].Elements.Count; j++)
                {
                    Construction component = components[idx];

                    // The first lookup matches by resource id; the fallback below matches the IFC
                    // material name against the resource's full name.
                    List<CalculationResult> useResults = results.ToList().Where(x => x.IdData == component.Elements[j].Resource.Id 
                                                        && x.Class == component.Class 
                                                        && (x.Unit == component.Elements[j].Units || (component.Elements[j].Units == "ton" && x.Unit == "kg")) 
                                                        && x.SameThickness(component.Elements[j])).ToList();


                    if (useResults.Count == 0)
                    {
                        useResults = results.ToList().Where(x => x.IFCMaterial == component.Elements[j].Resource.FullName
                                                            && x.Class == component.Class
                                                            && (x.Unit == component.Elements[j].Units || (component.Elements[j].Units == "ton" && x.Unit == "kg")) 
                                                            && x.SameThickness(component.Elements[j])).ToList();
                    }

                    if (useResults.Count == 0)
                    {
                        string _msg = "No results retrieved for the following material: " + components[idx].Elements[j].Resource.FullName;
                        msg.Add(_msg);
                        ErrorLogger.LogError(_msg, "GetResults(IEnumerable<CalculationResult> results, ref List<Construction> components, ref List<string> msg)");
                        // An unmatched element adds nothing to the sums, but its message makes
                        // GetCO2Results return 0.
                        continue;
                    }

                    // When several results match, only the first one is used.
                    CalculationResult result = useResults[0];

                    // An unmappable label still adds the result to the sums, but it blocks the
                    // SUCCESS status.
                    if (result.DataLabel == "" || result.DataLabel == "none")
                    {
                        string _msg = "Material mapping not possible: " + components[idx].Elements[j].Resource.FullName;
                        msg.Add(_msg);
                        validResult = false;
                    }

                    int quantityMultiplier = (components[idx].Elements[j].Units == "ton") ? 1000 : 1;
                    components[idx].ResultAbsolute += (result.ResultByUnit * components[idx].Elements[j].Quantity * quantityMultiplier);
                    // Each contribution divided by the result's per-volume value gives an
                    // equivalent volume. For example, 100 at 50 per unit of volume adds 2.
                    gross_volume += (result.ResultByUnit * components[idx].Elements[j].Quantity * quantityMultiplier / result.ResultByVolume);

                    if (result.ResultStatus != "SUCCESS")
                    {
                        // When several elements fail, the status and warnings of the last failing
                        // element are kept.
                        components[idx].Status = result.ResultStatus;
                        components[idx].Warnings = result.Warning;

                        msg.Add("Calculation of " + components[idx].Elements[j].Resource.FullName + " was not successful");
                        validResult = false;
                    }
                }
                
                // Intensity is the total divided by the summed volume, so 100 over a volume of 2
                // gives 50. It is 0 when no volume was accumulated.
                components[idx].ResultByVolume = gross_volume > 0 ? components[idx].ResultAbsolute / gross_volume : 0;

                if (validResult)
                {
                    components[idx].Status = "SUCCESS";
                }
            }

            double totalResults =  components.Sum(x => x.ResultAbsolute);

            Dictionary<string, double> groupedAbsoluteResults = new Dictionary<string, double>();
            Dictionary<string, double> groupedRelativeResults = new Dictionary<string, double>();
            Dictionary<string, int> materialCount = new Dictionary<string, int>(); 

            for (int idx = 0; idx < components.Count; idx++)
            {

                // The share is a percentage rounded to one decimal, so 25 of 200 gives 12.5.
                components[idx].ResultShare = Math.Round((components[idx].ResultAbsolute / totalResults) * 100, 1);

                // The group key joins the first element's full name, its unit and the class with
                // no separator, so every component needs at least one element.
                string key = components[idx].Elements[0].Resource.FullName + components[idx].Elements[0].Units + components[idx].Class;

                if (!groupedAbsoluteResults.ContainsKey(key))
                {
                    groupedAbsoluteResults.Add(key, 0);
                    groupedRelativeResults.Add(key, 0); 
                    materialCount.Add(key, 0);
                }

                groupedAbsoluteResults[key] += components[idx].ResultAbsolute;
                groupedRelativeResults[key] += components[idx].ResultByVolume;
                materialCount[key] += 1;
            }

            foreach(string key in groupedAbsoluteResults.Keys)
            {
                // The group intensity is the plain average of its components' intensities, not a
                // weighted one.
                groupedRelativeResults[key] = groupedRelativeResults[key] / materialCount[key];
            }

            Dictionary<string, double> absQuints = new Dictionary<string, double>();
            Dictionary<string, double> relQuints = new Dictionary<string, double>();

            // Both lists hold the same keys, one ordered by summed absolute value and the other by
            // averaged intensity, highest first.
            List<string> orderedAbsoluteMaterials = groupedAbsoluteResults.Keys.OrderByDescending(x => groupedAbsoluteResults[x]).ToList();
            List<string> orderedRelativeMaterials = groupedAbsoluteResults.Keys.OrderByDescending(x => groupedRelativeResults[x]).ToList();

            int quintileCount = 1;
            // With 7 groups this is 1.4, and the rounded limits are 1, 3, 4 and 6, so positions 1
            // to 7 get quintiles 1, 2, 2, 3, 4, 4 and 5. Math.Round rounds halves to even.
            double materialsPerQuintile = orderedAbsoluteMaterials.Count/5.0; 

            for (int idx = 0; idx < orderedAbsoluteMaterials.Count; idx++)
            {
                absQuints.Add(orderedAbsoluteMaterials[idx], 0);
                relQuints.Add(orderedRelativeMaterials[idx], 0);

                // Quintile 1 always takes at least the first position. With only 2 groups, though,
                // the limits round to 0, 1, 1 and 2, so the second position gets quintile 4.
                if (quintileCount <= Math.Max(1, Math.Round(materialsPerQuintile)))
                {
                    absQuints[orderedAbsoluteMaterials[idx]] = 1;
                    relQuints[orderedRelativeMaterials[idx]] = 1;
                }
                else if(quintileCount > Math.Round(materialsPerQuintile) && quintileCount <= Math.Round(2.0 * materialsPerQuintile))
                {
                    absQuints[orderedAbsoluteMaterials[idx]] = 2;
                    relQuints[orderedRelativeMaterials[idx]] = 2;
                }
                else if(quintileCount > Math.Round(2.0 * materialsPerQuintile) && quintileCount <= Math.Round(3.0 * materialsPerQuintile))
                {
                    absQuints[orderedAbsoluteMaterials[idx]] = 3;
                    relQuints[orderedRelativeMaterials[idx]] = 3;
                }
                else if(quintileCount > Math.Round(3.0* materialsPerQuintile) && quintileCount <= Math.Round(4.0 * materialsPerQuintile))
                {
                    absQuints[orderedAbsoluteMaterials[idx]] = 4;
                    relQuints[orderedRelativeMaterials[idx]] = 4;
                }
                else
                {
                    absQuints[orderedAbsoluteMaterials[idx]] = 5;
                    relQuints[orderedRelativeMaterials[idx]] = 5;
                }

                // quintileCount is the 1-based position shared by both orderings, so one key can
                // get different absolute and intensity quintiles.
                quintileCount++; 
            }

            for (int idx = 0; idx < components.Count; idx++)
            {
                string key = components[idx].Elements[0].Resource.FullName + components[idx].Elements[0].Units + components[idx].Class;
                // Every component's key was added in the loop above, so these lookups find a
                // value.
                components[idx].AbsoluteShareQuintile = absQuints[key];
                components[idx].IntensityQuintile = relQuints[key];
            }

            return totalResults;
        }

        /// <summary>
        /// Thickness matters only for area results; any other unit counts as the same thickness.
        /// </summary>
        private static bool SameThickness(this CalculationResult result, Material material)
        {
            double tolerance = 0.01;

            if (result.Unit != "m2" && result.Unit != "sq ft")
                return true;

            if((result.Unit == "m2" && material.Units == "m2") || (result.Unit == "sq ft" && material.Units == "sq ft"))
            {
                // Matching units need equal thickness or a difference under 1 % of the result's
                // thickness, so 200 against 201 (0.5 %) matches.
                if (result.Thickness == material.Thickness || Math.Abs(result.Thickness - material.Thickness) / result.Thickness < tolerance)
                    return true; 
            }

            // Imperial materials are in m2 here (ToSI) with their thickness in inches, sent rounded to mm
            if(result.Unit == "m2" && material.UnitTypes == UnitTypes.Imperial)
            {

                // For example, 6 in gives 152 mm, which matches a result thickness of 152.
                if (Math.Abs(result.Thickness - Math.Round(material.Thickness*25.4)) / result.Thickness < tolerance)
                    return true;
            }

            return false; 
        }

    }  
}
