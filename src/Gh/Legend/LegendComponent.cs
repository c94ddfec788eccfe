/*
 * Holds the legend's settings: three switches, a colour per wire type family, and user-given names
 * keyed by colour ARGB, all saved and restored by Write and Read. The component has no inputs or
 * outputs, and its solve only warns when the document holds more than one Legend. Static helpers
 * scan a document: ColoursInUse lists explicitly coloured wires, FamiliesInUse lists the families
 * of uncoloured wires, and In returns the first Legend found. LegendAttributes reads these
 * settings, draws them and changes them on clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eel.Core;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace Eel.Gh.Legend
{
    // What the wire colours mean, and whether they mean anything at all.
    public class LegendComponent : GH_Component
    {
        /// <summary>
        /// Colours are kept as ARGB ints so they serialise with SetInt32 and compare by value.
        /// </summary>
        readonly Dictionary<WireFamily, int> _familyColours = DefaultFamilyColours();

        static Dictionary<WireFamily, int> DefaultFamilyColours()
        {
            // Looks up a palette swatch by name, ignoring case, and falls back to the first swatch
            // if the name is not found.
            Color By(string name)
            {
                foreach (var swatch in WirePalette.Swatches)
                    if (string.Equals(swatch.Key, name, StringComparison.OrdinalIgnoreCase))
                        return swatch.Value;
                return WirePalette.Swatches[0].Value;
            }

            // Unknown has no entry, so ColourFor(Unknown) returns null and it never gets a row.
            return new Dictionary<WireFamily, int>
            {
                [WireFamily.Text] = By("Graphite").ToArgb(),
                [WireFamily.Value] = By("Slate").ToArgb(),
                [WireFamily.Boolean] = By("Citron").ToArgb(),
                [WireFamily.Transform] = By("Gold").ToArgb(),
                [WireFamily.Curve] = By("Teal").ToArgb(),
                [WireFamily.Point] = By("Cyan").ToArgb(),
                [WireFamily.Vector] = By("Sky").ToArgb(),
                [WireFamily.Plane] = By("Blue").ToArgb(),
                [WireFamily.Surface] = By("Indigo").ToArgb(),
                [WireFamily.Brep] = By("Violet").ToArgb(),
                [WireFamily.SubD] = By("Purple").ToArgb(),
                [WireFamily.Mesh] = By("Moss").ToArgb(),
                [WireFamily.Display] = By("Fuchsia").ToArgb(),
                [WireFamily.Annotation] = By("Rose").ToArgb(),
                [WireFamily.Document] = By("Magenta").ToArgb(),
            };
        }

        bool _showLabels;
        bool _autoColour;
        /// <summary>
        /// Keys are colour ARGB values; an entry exists only for non-blank text.
        /// </summary>
        readonly Dictionary<int, string> _meanings = new Dictionary<int, string>();
        bool _showLegend = true;

        public LegendComponent()
            : base("Legend", "Legend",
                "Names the wire colours, and shows them as a floating key or as labels on the wires themselves.\n\n" +
                "Rows appear for the colours in use. Click one to name it. Drag a wire's label to move it; it stays put relative to the wire.",
                "Eel", "Wires")
        { }

        public bool AutoColour { get => _autoColour; set => _autoColour = value; }

        public Color? ColourFor(WireFamily family)
        {
            if (_familyColours.TryGetValue(family, out int argb))
                return Color.FromArgb(argb);
            return null;
        }

        public void SetFamilyColour(WireFamily family, Color colour)
        {
            // Unknown is never given a colour, so it never gains a legend row.
            if (family == WireFamily.Unknown) return;
            _familyColours[family] = colour.ToArgb();
        }

        public bool ShowLegend { get => _showLegend; set => _showLegend = value; }
        public bool ShowLabels { get => _showLabels; set => _showLabels = value; }

        public string MeaningFor(Color colour)
            => _meanings.TryGetValue(colour.ToArgb(), out var text) ? text : string.Empty;

        public void SetMeaning(Color colour, string text)
        {
            int argb = colour.ToArgb();
            // Whitespace-only text, such as "  ", removes the entry; any other text is stored
            // trimmed.
            if (string.IsNullOrWhiteSpace(text)) _meanings.Remove(argb);
            else _meanings[argb] = text.Trim();
        }

        // The colours actually present on wires right now, so the key needs no maintenance: it grows
        // when you colour a wire and shrinks when you change it.
        public static List<Color> ColoursInUse(GH_Document document)
        {
            // A set of ARGB values, so a colour shared by many wires appears once.
            var found = new HashSet<int>();
            var store = document == null ? null : DocumentBinder.For(document);
            if (store != null)
            {
                foreach (var entry in store.Entries)
                    if (entry.Value?.Colour.HasValue == true)
                        found.Add(entry.Value.Colour.Value.ToArgb());
            }

            // Lead with the recognised swatches, then anything custom, so one name per colour.
            var known = WirePalette.Swatches.Select(s => s.Value).Where(c => found.Contains(c.ToArgb())).ToList();
            foreach (int argb in found)
                if (known.All(c => c.ToArgb() != argb))
                    known.Add(Color.FromArgb(argb));

            return known;
        }

        // The type families of the wires that carry no colour of their own, in the standard order.
        public static List<WireFamily> FamiliesInUse(GH_Document document)
        {
            var found = new HashSet<WireFamily>();
            // A null document yields an empty list rather than an exception.
            if (document == null) return new List<WireFamily>();

            var store = DocumentBinder.For(document);
            foreach (var run in WireGraph.Runs(document, store))
            {
                // Anything already given a colour takes those wires out of every family.
                if (run.Style?.Colour.HasValue == true) continue;
                var family = WireTypeReader.FamilyOf(run.Source);
                if (family != WireFamily.Unknown) found.Add(family);
            }

            // The result follows WireTypes.Ordered, whatever order the runs were scanned in.
            return WireTypes.Ordered.Where(found.Contains).ToList();
        }

        public static LegendComponent In(GH_Document document)
        {
            if (document == null) return null;
            // Returns the first Legend in document.Objects order; this is the one the warning in
            // SolveInstance refers to.
            foreach (var obj in document.Objects)
                if (obj is LegendComponent legend) return legend;
            return null;
        }

        public override void CreateAttributes() => m_attributes = new LegendAttributes(this);

        protected override void RegisterInputParams(GH_InputParamManager manager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager manager) { }

        protected override void SolveInstance(IGH_DataAccess access)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            // Only a warning is raised; each extra Legend still solves normally.
            int count = doc.Objects.OfType<LegendComponent>().Count();
            if (count > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "There is more than one Legend in this document. Only the first governs the floating key and the labels.");
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("EelShowLegend", _showLegend);
            writer.SetBoolean("EelShowLabels", _showLabels);
            writer.SetBoolean("EelAutoColour", _autoColour);
            // Only families present in the dictionary are written, each under its integer enum
            // value.
            foreach (var family in WireTypes.Ordered)
                if (_familyColours.TryGetValue(family, out int argb))
                    writer.SetInt32("EelFamily" + (int)family, argb);
            // Meanings are written as a count plus indexed key/text pairs; the index is just the
            // enumeration position.
            writer.SetInt32("EelMeaningCount", _meanings.Count);
            int i = 0;
            foreach (var meaning in _meanings)
            {
                writer.SetInt32("EelMeaningKey" + i, meaning.Key);
                writer.SetString("EelMeaningText" + i, meaning.Value);
                i++;
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Each switch keeps its current value when its key is missing from the file.
            bool b = _showLegend;
            if (reader.TryGetBoolean("EelShowLegend", ref b)) _showLegend = b;
            b = _showLabels;
            if (reader.TryGetBoolean("EelShowLabels", ref b)) _showLabels = b;
            b = _autoColour;
            if (reader.TryGetBoolean("EelAutoColour", ref b)) _autoColour = b;

            foreach (var family in WireTypes.Ordered)
            {
                // Families missing from the file keep their default colours.
                int argb = 0;
                if (reader.TryGetInt32("EelFamily" + (int)family, ref argb))
                    _familyColours[family] = argb;
            }

            // Meanings are replaced entirely. A pair with a missing key, missing text, or blank
            // text is skipped, and the text is stored as read, without trimming.
            _meanings.Clear();
            int count = 0;
            if (reader.TryGetInt32("EelMeaningCount", ref count))
                for (int i = 0; i < count; i++)
                {
                    int argb = 0;
                    string text = string.Empty;
                    if (reader.TryGetInt32("EelMeaningKey" + i, ref argb) &&
                        reader.TryGetString("EelMeaningText" + i, ref text) && !string.IsNullOrWhiteSpace(text))
                        _meanings[argb] = text;
                }

            return base.Read(reader);
        }

        protected override Bitmap Icon => IconArt.Legend;

        public override Guid ComponentGuid => new Guid("41f6b7d9-0c25-4e83-9a6b-52d8137ec904");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
