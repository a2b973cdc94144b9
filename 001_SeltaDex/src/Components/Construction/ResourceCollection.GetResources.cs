/*
 * Reads the JSON resource library at ResourceFile into the shared Resources list that
 * FilterResources searches. It then builds five filter menus from that list, and their keys are
 * the values FilterResources compares against. A missing file or a missing "resources" key throws
 * before anything is assigned, so the old list and menus stay in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SeltaDex.LCA;

namespace SeltaDex.Utilities
{
    public static partial class ResourceCollection
    {
        public static void GetResources()
        {
            // Loads the resource library {"resources": [...]} and the filter menus (key -> menu text) of its profiles
            JObject library = JObject.Parse(File.ReadAllText(ResourceFile));
            Resources = library["resources"].ToObject<List<LCAProfile>>();

            Domains = GetMenu(Resources.Where(x => x.Data != null).SelectMany(x => x.Data.Select(d => new KeyValuePair<string, string>(d, d))));
            Countries = GetMenu(Resources.Select(x => new KeyValuePair<string, string>(x.Country, string.IsNullOrEmpty(x.Area) ? x.Country : x.Area)));
            SubTypes = GetMenu(Resources.Select(x => new KeyValuePair<string, string>(x.SubType, x.SubType)));
            Types = GetMenu(Resources.Select(x => new KeyValuePair<string, string>(x.Type, x.Type)));
            DataSource = GetMenu(Resources.Select(x => new KeyValuePair<string, string>(x.EPD_Program, x.EPD_Program)));
        }

        private static Dictionary<string, string> GetMenu(IEnumerable<KeyValuePair<string, string>> entries)
        {
            // One entry per key, in the order of the menu texts
            Dictionary<string, string> menu = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in entries.Where(x => !string.IsNullOrEmpty(x.Key)).OrderBy(x => x.Value))
            {
                // The first entry per key after sorting is kept. For example, two "NO" profiles,
                // one with Area "Norway" and one with no Area, give the texts "Norway" and "NO";
                // "NO" sorts first, so the menu shows "NO".
                if (!menu.ContainsKey(entry.Key))
                    menu.Add(entry.Key, entry.Value);
            }
            return menu;
        }
    }
}
