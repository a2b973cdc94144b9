/*
 * Narrows the shared list of LCA profiles that ResourceCollection.GetResources loads to those that
 * match menu choices and a free-text search. FilterResources applies the exact-match filters
 * first. It then hands its new list by reference to SearchResources, which replaces the list with
 * the text matches.
 */
using SeltaDex.LCA;
using SeltaDex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaDex.HelperLibraries
{
    public static class Component_LCAProfile
    {
        /// <summary>
        /// Every filter except the search compares exactly and case-sensitively. The IsMultiPart
        /// value "true" matches in any case, and passing false for systemsAndAssemblies switches
        /// that filter off.
        /// </summary>
        public static List<LCAProfile> FilterResources(string domain, string country, string subType, string type, string dataSource, string searchString = "", bool systemsAndAssemblies = false)
        {
            // Keeps the profiles of the database that match every filter ("ALL" matches all)
            List<LCAProfile> resources = ResourceCollection.Resources.Where(x =>
                (domain == "ALL" || (x.Data != null && x.Data.Contains(domain))) &&
                (country == "ALL" || x.Country == country) &&
                (subType == "ALL" || x.SubType == subType) &&
                (type == "ALL" || x.Type == type) &&
                (dataSource == "ALL" || x.EPD_Program == dataSource) &&
                (!systemsAndAssemblies || string.Equals(x.IsMultiPart, "true", StringComparison.OrdinalIgnoreCase))).ToList();

            SearchResources(ref resources, searchString);
            return resources;
        }

        public static void SearchResources(ref List<LCAProfile> resources, string searchString)
        {
            // Keeps the profiles whose search string or full name contains the search text
            if (string.IsNullOrEmpty(searchString))
                return;

            resources = resources.Where(x => Contains(x.SearchString, searchString) || Contains(x.FullName, searchString)).ToList();
        }

        private static bool Contains(string text, string searchString)
        {
            // A case-insensitive substring test; a null field never matches. For example, "CONC"
            // finds "Ready-mix concrete".
            return text != null && text.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
