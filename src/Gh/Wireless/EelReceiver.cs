/*
 * A receiver component has no inputs, and its nickname names a channel. On solve it finds the
 * sender of that name in its own document and outputs that sender's data tree unchanged. When it
 * is untuned or no sender matches, it warns and outputs nothing. Tune renames it as one undo step
 * and re-solves it. An optional accent colour is saved as an ARGB integer under "EelAccent", and a
 * missing entry reads back as null.
 */
using System;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace Eel.Gh.Wireless
{
    /// <summary>
    /// Receiver component: its NickName is the channel it is tuned to, and it outputs, unchanged,
    /// the tree of the sender of that name.
    /// </summary>
    public class EelReceiver : GH_Component, IEelAccent
    {
        /// <summary>
        /// Null means the default colour.
        /// </summary>
        Color? _accent;

        public EelReceiver()
            : base("Eel Receive", "Receive", "Outputs the data of the Eel Send component with the same name.\n\nPick the channel from the menu on the component.", "Eel", "Wires")
        {
        }

        public string Channel { get { return NickName; } }
        public Color? Accent { get { return _accent; } set { _accent = value; } }

        /// <summary>
        /// Tunes to a channel as one undo step; an empty name detaches the receiver.
        /// </summary>
        public void Tune(string name)
        {
            // Recorded before the rename, so undo brings back the previous channel.
            RecordUndoEvent("Eel tune receiver");
            NickName = name ?? string.Empty;
            // Both the layout and the solution are expired, so the next redraw and solution use
            // the new name.
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new EelReceiverAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager manager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager manager)
        {
            manager.AddGenericParameter("Data", "D", "The data broadcast on this channel", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess access)
        {
            // A name made only of spaces counts as untuned, the same as an empty one.
            if (string.IsNullOrWhiteSpace(Channel))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This receiver is not tuned to a channel. Pick one from its menu.");
                return;
            }

            // The lookup covers only the document that holds this receiver.
            var sender = WirelessRegistry.Find(OnPingDocument(), Channel);
            if (sender == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No sender is named \"" + Channel + "\".");
                return;
            }

            // The sender's whole tree goes to the single output, with its branch paths kept.
            access.SetDataTree(0, sender.Data);
        }

        public override bool Write(GH_IWriter writer)
        {
            // Nothing is written for the default colour, as the sender does.
            if (_accent.HasValue) writer.SetInt32("EelAccent", _accent.Value.ToArgb());
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int argb = 0;
            // When the key is absent, the accent is reset to null, so a component read from a file
            // without it uses the default colour.
            _accent = reader.TryGetInt32("EelAccent", ref argb) ? (Color?)Color.FromArgb(argb) : null;
            return base.Read(reader);
        }

        protected override Bitmap Icon { get { return IconArt.Receive; } }
        /// <summary>
        /// The sample document in the start program emits the receiver by this id, so changing it
        /// breaks that lookup.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("6d1e9b37-4a85-4f2c-b6d0-3e7c8a15f294"); } }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
    }
}
