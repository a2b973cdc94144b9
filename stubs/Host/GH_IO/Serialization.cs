// Stand-in for GH_IO (Grasshopper's archive library): GH_IWriter/GH_IReader over a chunk tree stored as XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface GH_IWriter
    {
        void SetString(string item_name, string item_value);
        void SetString(string item_name, int item_index, string item_value);
        void SetInt32(string item_name, int item_value);
        void SetDouble(string item_name, double item_value);
        void SetBoolean(string item_name, bool item_value);
        void SetBoolean(string item_name, int item_index, bool item_value);
        GH_IWriter CreateChunk(string chunk_name);
        GH_IWriter CreateChunk(string chunk_name, int chunk_index);
    }

    public interface GH_IReader
    {
        bool ItemExists(string item_name);
        bool ItemExists(string item_name, int item_index);
        string GetString(string item_name);
        string GetString(string item_name, int item_index);
        int GetInt32(string item_name);
        double GetDouble(string item_name);
        bool GetBoolean(string item_name);
        bool GetBoolean(string item_name, int item_index);
        bool TryGetString(string item_name, ref string value);
        GH_IReader FindChunk(string chunk_name);
        GH_IReader FindChunk(string chunk_name, int chunk_index);
    }

    /// <summary>One chunk of an archive: named items (kept as invariant text) and child chunks.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, string> m_items = new Dictionary<string, string>();
        private readonly Dictionary<string, GH_Chunk> m_chunks = new Dictionary<string, GH_Chunk>();

        public GH_Chunk(string name)
        {
            Name = name;
        }

        public string Name { get; }

        private static string Key(string name, int index) => index < 0 ? name : name + "(" + index + ")";

        private string Item(string key)
        {
            string value;
            if (!m_items.TryGetValue(key, out value))
                throw new KeyNotFoundException("Item '" + key + "' not found in chunk '" + Name + "'");
            return value;
        }

        public void SetString(string item_name, string item_value) => SetString(item_name, -1, item_value);
        public void SetString(string item_name, int item_index, string item_value) => m_items[Key(item_name, item_index)] = item_value ?? "";
        public void SetInt32(string item_name, int item_value) => SetString(item_name, item_value.ToString(CultureInfo.InvariantCulture));
        public void SetDouble(string item_name, double item_value) => SetString(item_name, item_value.ToString("R", CultureInfo.InvariantCulture));
        public void SetBoolean(string item_name, bool item_value) => SetBoolean(item_name, -1, item_value);
        public void SetBoolean(string item_name, int item_index, bool item_value) => SetString(item_name, item_index, item_value ? "true" : "false");

        public GH_IWriter CreateChunk(string chunk_name) => CreateChunk(chunk_name, -1);

        public GH_IWriter CreateChunk(string chunk_name, int chunk_index)
        {
            GH_Chunk chunk = new GH_Chunk(Key(chunk_name, chunk_index));
            m_chunks[chunk.Name] = chunk;
            return chunk;
        }

        public bool ItemExists(string item_name) => m_items.ContainsKey(item_name);
        public bool ItemExists(string item_name, int item_index) => m_items.ContainsKey(Key(item_name, item_index));
        public string GetString(string item_name) => Item(item_name);
        public string GetString(string item_name, int item_index) => Item(Key(item_name, item_index));
        public int GetInt32(string item_name) => int.Parse(Item(item_name), CultureInfo.InvariantCulture);
        public double GetDouble(string item_name) => double.Parse(Item(item_name), CultureInfo.InvariantCulture);
        public bool GetBoolean(string item_name) => GetBoolean(item_name, -1);
        public bool GetBoolean(string item_name, int item_index) => Item(Key(item_name, item_index)) == "true";

        public bool TryGetString(string item_name, ref string value)
        {
            if (!ItemExists(item_name)) return false;
            value = GetString(item_name);
            return true;
        }

        public GH_IReader FindChunk(string chunk_name) => FindChunk(chunk_name, -1);

        public GH_IReader FindChunk(string chunk_name, int chunk_index)
        {
            GH_Chunk chunk;
            return m_chunks.TryGetValue(Key(chunk_name, chunk_index), out chunk) ? chunk : null;
        }

        public XElement ToXml()
        {
            return new XElement("chunk", new XAttribute("name", Name),
                m_items.Select(i => new XElement("item", new XAttribute("name", i.Key), i.Value)),
                m_chunks.Values.Select(c => c.ToXml()));
        }

        public static GH_Chunk FromXml(XElement element)
        {
            GH_Chunk chunk = new GH_Chunk((string)element.Attribute("name"));
            foreach (XElement item in element.Elements("item"))
                chunk.m_items[(string)item.Attribute("name")] = item.Value;
            foreach (XElement child in element.Elements("chunk"))
            {
                GH_Chunk c = FromXml(child);
                chunk.m_chunks[c.Name] = c;
            }
            return chunk;
        }
    }
}
