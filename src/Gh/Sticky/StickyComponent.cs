/*
 * Holds a sticky note's text, colour and size, keeps the size at or above a floor, and writes all
 * four to the saved document under its own keys so they come back on load. The canvas attributes
 * read these properties to draw the note and write back to them on resize or edit. The right-click
 * menu sets the colour from the shared swatch list, with one undo step per change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace Eel.Gh.Sticky
{
    /// <summary>A sticky note on the canvas.
    ///
    /// A layout-only component — it computes nothing and has no inputs or outputs. It holds the note's
    /// text, colour and size, saves them with the document, and leaves the drawing and the mouse
    /// handling to <see cref="StickyAttributes"/>.</summary>
    public class StickyComponent : GH_Component
    {
        /// <summary>The smallest a note is allowed to be, so the grip can't drag it shut to nothing.</summary>
        public const float MinWidth = 90f;
        public const float MinHeight = 54f;

        /// <summary>
        /// Defaults for a new note; the starting size of 168 by 104 sits above the 90 by 54 floor,
        /// and the colour is the second swatch in the list.
        /// </summary>
        private string _text = "Double-click to write";
        private Color _colour = WirePalette.Swatches[1].Value;
        private float _width = 168f;
        private float _height = 104f;

        public StickyComponent()
            : base(
                "Sticky",
                "Sticky",
                "A note on the canvas.\n\n" +
                "Double-click to write on it, drag the bottom-right corner to resize, and right-click to " +
                "change its colour.",
                "Eel",
                "Wires")
        {
        }

        /// <summary>
        /// A null value is stored as an empty string, so the text is never null when drawn or
        /// saved.
        /// </summary>
        public string Text { get => _text; set => _text = value ?? string.Empty; }
        public Color Colour { get => _colour; set => _colour = value; }
        /// <summary>
        /// The size is only limited from below: setting a width of 40 stores 90, while any larger
        /// value is kept as given.
        /// </summary>
        public float NoteWidth { get => _width; set => _width = Math.Max(MinWidth, value); }
        public float NoteHeight { get => _height; set => _height = Math.Max(MinHeight, value); }

        //
        // Grasshopper
        //

        public override void CreateAttributes()
        {
            // Swapping in the custom attributes hands all painting and mouse handling for this
            // component to them.
            m_attributes = new StickyAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager manager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager manager) { }
        protected override void SolveInstance(IGH_DataAccess access) { /* layout-only */ }

        //
        // I/O
        //

        public override bool Write(GH_IWriter writer)
        {
            // The colour is stored as one ARGB integer, alpha included, and rebuilt with
            // Color.FromArgb on read.
            writer.SetString("EelStickyText", _text);
            writer.SetInt32("EelStickyColour", _colour.ToArgb());
            writer.SetSingle("EelStickyWidth", _width);
            writer.SetSingle("EelStickyHeight", _height);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // A key absent from the file leaves the current value in place. Read assigns the
            // fields directly, so it repeats the minimum-size clamp that the setters would apply.
            string text = _text;
            if (reader.TryGetString("EelStickyText", ref text)) _text = text ?? string.Empty;

            int colour = _colour.ToArgb();
            if (reader.TryGetInt32("EelStickyColour", ref colour)) _colour = Color.FromArgb(colour);

            float width = _width;
            if (reader.TryGetSingle("EelStickyWidth", ref width)) _width = Math.Max(MinWidth, width);

            float height = _height;
            if (reader.TryGetSingle("EelStickyHeight", ref height)) _height = Math.Max(MinHeight, height);

            return base.Read(reader);
        }

        //
        // Palette metadata.
        //

        protected override Bitmap Icon => IconArt.Sticky;
        /// <summary>
        /// Grasshopper uses this GUID to recreate the component when a document is opened, so it
        /// must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9e5b2140-7c83-4a6f-b219-8d40e6c5a731");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>Lets the note's colour be changed from its right-click menu, one item per swatch.</summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            foreach (KeyValuePair<string, Color> swatch in WirePalette.Swatches)
            {
                // Each menu handler captures its own swatch colour.
                Color colour = swatch.Value;
                ToolStripMenuItem item = GH_DocumentObject.Menu_AppendItem(
                    menu, swatch.Key, (s, e) =>
                {
                    // Colours are compared as ARGB values, because Color equality also compares
                    // names, and a named colour would not match an identical ARGB one. Picking the
                    // current colour adds no undo entry.
                    if (_colour.ToArgb() == colour.ToArgb()) return;
                    // The undo record is taken before the change, so undoing returns the previous
                    // colour.
                    RecordUndoEvent("Eel sticky colour");
                    _colour = colour;
                    Instances.ActiveCanvas?.Invalidate();
                });
                item.Image = WirePalette.Swatch(colour, 16);
                item.Checked = _colour.ToArgb() == colour.ToArgb();
            }
        }
    }
}
