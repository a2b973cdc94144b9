/*
 * Holds one LCA profile record as read from JSON. Newtonsoft.Json maps each JSON key onto a
 * property, the copy constructor duplicates a profile, and ToString builds a short multi-line
 * summary from the name, allowed units and EPD program.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SeltaDex.LCA
{
    [Serializable]
    public class LCAProfile : ISeltaDex
    {
        public LCAProfile()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public LCAProfile(LCAProfile other)
        {
            // These are plain assignments, so the copy shares the same List instances as the
            // original; adding to Data, CombinedUnits, Areas, AllowedUnits or EnabledPurposes
            // through one profile changes the other too.
            this.Id = other.Id;
            this.EPD_Program = other.EPD_Program;
            this.Type = other.Type;
            this.Data = other.Data;
            this.FullName = other.FullName;
            this.SearchString = other.SearchString;
            this.SubType = other.SubType;
            this.CombinedUnits = other.CombinedUnits;
            this.Country = other.Country;
            this.Area = other.Area;
            this.Areas = other.Areas;
            this.AllowedUnits = other.AllowedUnits;
            this.IsMultiPart = other.IsMultiPart;
            this.FixedThickness_MM = other.FixedThickness_MM;
            this.DefaultThickness_MM = other.DefaultThickness_MM;
            this.EnabledPurposes = other.EnabledPurposes;
        }

        /// <summary>
        /// The JSON key "_id" feeds Id, and every other property is likewise bound by its
        /// JsonProperty name, so renaming a C# property does not change the serialized form.
        /// </summary>
        [JsonProperty(PropertyName = "_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "epdProgram")]
        public string EPD_Program { get; set; }

        [JsonProperty(PropertyName = "environmentDataSourceType")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "dataProperties")]
        public List<string> Data { get; set; }

        [JsonProperty(PropertyName = "staticFullName")]
        public string FullName { get; set; }

        [JsonProperty(PropertyName = "searchString")]
        public string SearchString { get; set; }

        [JsonProperty(PropertyName = "resourceSubType")]
        public string SubType { get; set; }

        [JsonProperty(PropertyName = "combinedUnits")]
        public List<string> CombinedUnits { get; set; }

        [JsonProperty(PropertyName = "isoCountryCode")]
        public string Country { get; set; }

        [JsonProperty(PropertyName = "area")]
        public string Area { get; set; }

        [JsonProperty(PropertyName = "areas")]
        public List<string> Areas { get; set; }

        [JsonProperty(PropertyName = "allowedUnits")]
        public List<string> AllowedUnits { get; set; }

        /// <summary>
        /// IsMultiPart and the two thickness values are typed as strings, so callers must parse
        /// them before doing arithmetic or boolean checks.
        /// </summary>
        [JsonProperty(PropertyName = "isMultiPart")]
        public string IsMultiPart { get; set; }

        [JsonProperty(PropertyName = "fixedThickness_mm")]
        public string FixedThickness_MM { get; set; }

        [JsonProperty(PropertyName = "defaultThickness_mm")]
        public string DefaultThickness_MM { get; set; }

        [JsonProperty(PropertyName = "enabledPurposes")]
        public List<string> EnabledPurposes { get; set; }

        public override string ToString()
        {
            string allowedUnitsString = "";
            // This throws NullReferenceException if AllowedUnits is null, for example after the
            // parameterless constructor when no JSON has filled it.
            foreach (string unit in this.AllowedUnits)
            {
                // Each unit is followed by ", ", so ["kg", "m2"] yields "kg, m2, " with a trailing
                // separator, and an empty list yields an empty string.
                allowedUnitsString += unit + ", ";
            }

            // A null FullName or EPD_Program concatenates as empty text rather than throwing.
            return "LCA Profile " +
                "\nName: " + this.FullName +
                "\nAllowedUnits: " + allowedUnitsString +
                "\nEPD Program: " + this.EPD_Program;
        }
    }
}
