/*
 * Wraps an ISeltaDex value as Grasshopper data and stores it in Grasshopper files as a JSON string
 * under the key "Object_json". Write serializes the value with a type name on every object, and
 * Read turns those names back into concrete classes through ISeltaDexBinder. Both methods then
 * hand off to the base class.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SeltaDex.Utilities;

namespace SeltaDex.LCA
{
    public class GH_SeltaDex : GH_Goo<ISeltaDex>
    {
        public override bool Write(GH_IWriter writer)
        {
            try
            {
                // Objects mode writes a type name for each object, so a value held as the
                // interface can later be rebuilt as its concrete class.
                var serializationSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    SerializationBinder = new ISeltaDexBinder()
                };

                // serialize input structure
                string output = JsonConvert.SerializeObject(this.Value, serializationSettings);

                // embed serialized string in grasshopper fileIO
                writer.SetString("Object_json", output);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            string output = "";

            // If the key is missing, Value keeps its current content and only the base read runs.
            if (reader.TryGetString("Object_json", ref output))
            {

                try
                {
                    // define deserialzation setting - reads the type names embedded by the write settings
                    var deserializationSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        SerializationBinder = new ISeltaDexBinder()
                    };

                    // Malformed JSON or a type name the binder cannot resolve raises an exception
                    // out of Read.
                    Value = JsonConvert.DeserializeObject<ISeltaDex>(output, deserializationSettings);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return base.Read(reader);
        }

        public GH_SeltaDex()
        {
        }

        public GH_SeltaDex(ISeltaDex element) : base(element)
        {
        }

        /// <summary>
        /// Passes the other instance's Value to the base constructor without cloning the ISeltaDex
        /// here.
        /// </summary>
        public GH_SeltaDex(GH_SeltaDex other)
            : base(other.Value)
        {
        }

        public override IGH_Goo Duplicate() => new GH_SeltaDex(this);
        public override bool IsValid => true;

        public override string TypeName => "LCA Object";


        public override string TypeDescription => "A LCA Object (LCA Profile, Material, Construction)";

        public override string ToString()
        {
            // The display text comes from the wrapped object, so Value must be set.
            return Value.ToString();
        }

        /// <summary>
        /// Returns false for every target type Q, so this data never converts to other types.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            // empty so as to ensure this component does not actually go and do the internals which it should not

            return false;
        }
    }
}
