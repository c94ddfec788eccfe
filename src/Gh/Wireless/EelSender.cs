/*
 * A component whose nickname is its channel. Each solve stores the input tree in Data, warns when
 * the name is blank or shared, and schedules a follow-up solution that expires the receivers tuned
 * to that name so they recompute. Joining or leaving a document registers or unregisters it with
 * WirelessRegistry, where receivers look senders up, and an optional accent colour is saved with
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;

namespace Eel.Gh.Wireless
{
    public class EelSender : GH_Component, IEelAccent
    {
        /// <summary>
        /// Null means the default look, and is then left out when saving.
        /// </summary>
        Color? _accent;

        public GH_Structure<IGH_Goo> Data { get; private set; } = new GH_Structure<IGH_Goo>();

        public EelSender()
            : base("Eel Send", "Send", "Broadcasts data to any Eel Receive component tuned to this name.\n\nRename this component to name the channel.", "Eel", "Wires")
        {
        }

        public string Channel { get { return NickName; } }
        public Color? Accent { get { return _accent; } set { _accent = value; } }

        void WriteAccent(GH_IWriter writer)
        {
            if (_accent.HasValue) writer.SetInt32("EelAccent", _accent.Value.ToArgb());
        }

        void ReadAccent(GH_IReader reader)
        {
            int argb = 0;
            // A missing key reads back as null rather than keeping the previous value.
            _accent = reader.TryGetInt32("EelAccent", ref argb) ? (Color?)Color.FromArgb(argb) : null;
        }

        public override void CreateAttributes()
        {
            m_attributes = new EelSenderAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager manager)
        {
            manager.AddParameter(new Grasshopper.Kernel.Parameters.Param_GenericObject(), "Data", "D", "Anything to broadcast", GH_ParamAccess.tree);
            // Optional, so an emptied input still solves and hands its receivers an empty tree.
            manager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager manager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess access)
        {
            // Fails when the optional input is empty; an empty tree then replaces the last one, so
            // receivers see no data instead of stale data.
            if (!access.GetDataTree(0, out GH_Structure<IGH_Goo> data))
            {
                data = new GH_Structure<IGH_Goo>();
            }

            // Set before any early return, so Data is current even when the name is blank or
            // nobody listens.
            Data = data;

            if (string.IsNullOrWhiteSpace(Channel))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This channel has no name. Rename the component to give it one.");
                return;
            }

            var document = OnPingDocument();

            if (document == null)
            {
                return;
            }

            // The count includes this sender, so a count above one means another sender shares the
            // name, ignoring case.
            if (document.Objects.OfType<EelSender>().Count(other => string.Equals(other.Channel, Channel, StringComparison.OrdinalIgnoreCase)) > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "More than one sender is named \"" + Channel + "\". Receivers will read only one of them.");
            }

            // Listed now, so the callback expires exactly the receivers found in this solve; with
            // none, nothing is scheduled.
            var listeners = WirelessRegistry.ReceiversOn(document, Channel).ToList();

            if (listeners.Count == 0)
            {
                return;
            }

            // The callback runs before a solution scheduled 5 ms out. ExpireSolution(false) only
            // marks each receiver expired, and that scheduled solution recomputes it.
            document.ScheduleSolution(5, doc =>
            {
                foreach (var receiver in listeners)
                {
                    receiver.ExpireSolution(false);
                }
            });
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            WirelessRegistry.Add(document, this);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            WirelessRegistry.Remove(document, this);
            base.RemovedFromDocument(document);
        }

        public override bool Write(GH_IWriter writer) { WriteAccent(writer); return base.Write(writer); }
        public override bool Read(GH_IReader reader) { ReadAccent(reader); return base.Read(reader); }

        protected override Bitmap Icon { get { return IconArt.Send; } }
        public override Guid ComponentGuid { get { return new Guid("2c8f5a41-9e7b-4d06-8b13-6f4a2d95c718"); } }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
    }
}
