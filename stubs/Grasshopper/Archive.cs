// Stands in for Grasshopper's file library: named values in nested chunks, kept as XML text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetSingle(string name, float value);
        void SetString(string name, string value);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetSingle(string name, ref float value);
        bool TryGetString(string name, ref string value);
        GH_IReader FindChunk(string name, int index);
    }

    /// <summary>Something that can be written to and read from a chunk.</summary>
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    /// <summary>One level of an archive: its values and its child chunks.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, string> _items = new Dictionary<string, string>();
        private readonly Dictionary<string, GH_Chunk> _chunks = new Dictionary<string, GH_Chunk>();

        public IEnumerable<KeyValuePair<string, string>> Items => _items;

        public void SetBoolean(string name, bool value) => _items[name] = value ? "true" : "false";
        public void SetInt32(string name, int value) => _items[name] = value.ToString(CultureInfo.InvariantCulture);
        public void SetSingle(string name, float value) => _items[name] = value.ToString("R", CultureInfo.InvariantCulture);
        public void SetString(string name, string value) => _items[name] = value ?? string.Empty;
        public GH_IWriter CreateChunk(string name, int index) => _chunks[name + "#" + index] = new GH_Chunk();

        public bool TryGetBoolean(string name, ref bool value) => Try(name, ref value, bool.TryParse);
        public bool TryGetInt32(string name, ref int value) => Try(name, ref value, (string s, out int v) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v));
        public bool TryGetSingle(string name, ref float value) => Try(name, ref value, (string s, out float v) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v));
        public bool TryGetString(string name, ref string value) => Try(name, ref value, (string s, out string v) => { v = s; return true; });
        public GH_IReader FindChunk(string name, int index) => _chunks.TryGetValue(name + "#" + index, out var chunk) ? chunk : null;

        private delegate bool Parser<T>(string text, out T value);

        private bool Try<T>(string name, ref T value, Parser<T> parse)
        {
            if (!_items.TryGetValue(name, out var text) || !parse(text, out var parsed)) return false;
            value = parsed;
            return true;
        }

        internal XElement ToXml(string name)
            => new XElement("chunk", new XAttribute("name", name),
                _items.Select(i => new XElement("item", new XAttribute("name", i.Key), i.Value)),
                _chunks.Select(c => c.Value.ToXml(c.Key)));

        internal static GH_Chunk FromXml(XElement element)
        {
            var chunk = new GH_Chunk();
            foreach (var item in element.Elements("item")) chunk._items[(string)item.Attribute("name")] = item.Value;
            foreach (var child in element.Elements("chunk")) chunk._chunks[(string)child.Attribute("name")] = FromXml(child);
            return chunk;
        }
    }

    /// <summary>A whole saved file, or the clipboard's text: named top-level chunks.</summary>
    public class GH_Archive
    {
        private GH_Chunk _root = new GH_Chunk();

        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(_root.CreateChunk(name, 0));

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = _root.FindChunk(name, 0);
            return chunk != null && obj.Read(chunk);
        }

        public string Serialize_Xml() => new XDocument(new XElement("Archive", _root.ToXml("Root"))).ToString();

        public bool Deserialize_Xml(string xml)
        {
            try
            {
                var root = XDocument.Parse(xml).Root?.Element("chunk");
                if (root == null) return false;
                _root = GH_Chunk.FromXml(root);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteToFile(string path)
        {
            File.WriteAllText(path, Serialize_Xml());
            return true;
        }

        public bool ReadFromFile(string path) => File.Exists(path) && Deserialize_Xml(File.ReadAllText(path));
    }
}
