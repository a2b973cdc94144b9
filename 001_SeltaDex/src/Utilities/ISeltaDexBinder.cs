/*
 * Resolves JSON type names for LCA objects during deserialization, mapping three known names
 * directly and leaving the rest to the default binder.
 */
using System;
using Newtonsoft.Json.Serialization;
using SeltaDex.LCA;

namespace SeltaDex.Utilities
{
    public class ISeltaDexBinder : DefaultSerializationBinder
    {
        public ISeltaDexBinder()
        {
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Maps stored type names onto the LCA object types
            switch (typeName)
            {
                // These cases match on the type name alone and ignore assemblyName, so they
                // resolve whatever assembly name was recorded.
                case "SeltaDex.LCA.LCAProfile":
                    return typeof(LCAProfile);
                case "SeltaDex.LCA.Material":
                    return typeof(Material);
                case "SeltaDex.LCA.Construction":
                    return typeof(Construction);
                default:
                    return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
