using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace Eel.Gh.Gate
{
    /// <summary>
    /// Passes the inputs that are turned on, straight through, and nothing else.
    ///
    /// It passes trees through unchanged, paths and all; several live inputs are
    /// merged in button order.
    ///
    /// OFF BY DEFAULT, so the component starts empty rather than letting the first branch
    /// through. The buttons on the component are how you change it.
    /// </summary>
    public class GateComponent : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Input count stays within Fewest..Most, so every input has its own bit in _live.
        /// </summary>
        public const int Fewest = 2;
        public const int Most = 10;

        /// <summary>
        /// One bit per input, bit n for input n; a set bit means live. Zero, the default,
        /// means nothing is live.
        /// </summary>
        int _live;

        public GateComponent()
            : base("Gate", "Gate",
                "Passes the live inputs through, chosen by the buttons on the component.\n\n"
                + "Nothing is live until a button is pressed. A press makes that input the only live one; "
                + "pressing the last live one again turns it off, so an empty output is a state you can choose. "
                + "SHIFT-CLICK adds and removes a button without disturbing the rest - several live inputs come out merged, in button order.\n\n"
                + "Zoom in and use the + and - on the input side to add or remove inputs, up to ten. "
                + "Anything passes: curves, planes, numbers, geometry.\n\n"
                + "Trees go through exactly as they arrive, paths and all. A selector that reshaped what it was handed would be worse than useless.\n\n"
                + "IT DOES NOT STOP THE UNSELECTED BRANCHES FROM COMPUTING. "
                + "Grasshopper solves every component that has what it needs, whether or not anything downstream wants the answer. "
                + "To stop the work, disable those components instead (right-click - Disable); Gate only decides what carries on from here.",
                "Eel", "Wires")
        { }

        public override Guid ComponentGuid { get { return new Guid("d4a7c318-6f52-4b09-8e6d-1c73b5a09f42"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override Bitmap Icon { get { return GateIcon.Bitmap; } }

        /// <summary>
        /// Indices outside the current inputs are never live.
        /// </summary>
        public bool IsLive(int index) { return index >= 0 && index < Params.Input.Count && (_live & (1 << index)) != 0; }

        int LiveCount()
        {
            int n = 0;
            for (int i = 0; i < Params.Input.Count; i++) if (IsLive(i)) n++;
            return n;
        }

        /// <summary>
        /// Plain press: that input is the whole selection, or - if it was already the
        /// only live one - the selection becomes empty. Shift: adds or removes it and
        /// leaves the rest alone, so several can be live at once and come out merged in
        /// button order.
        /// </summary>
        public void Press(int index, bool additive)
        {
            if (index < 0 || index >= Params.Input.Count) return;
            int bit = 1 << index;

            // With live 0b101, a plain press on input 1 gives 0b010, and pressing it again gives
            // 0; shift on input 0 gives 0b100.
            if (additive) _live ^= bit;
            else _live = IsLive(index) && LiveCount() == 1 ? 0 : bit;
        }

        public override void CreateAttributes()
        {
            m_attributes = new GateAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager manager)
        {
            // Optional like every added input, so an unwired one does not stop the live ones.
            for (int i = 0; i < Fewest; i++)
                manager[manager.AddGenericParameter("Input " + (i + 1), "Input " + (i + 1), Help(i), GH_ParamAccess.tree)].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager manager)
        {
            manager.AddGenericParameter("Output", "O",
                "The live inputs, passed through unchanged and merged in button order when there is more than one. "
                + "Empty when none is live.",
                GH_ParamAccess.tree);
        }

        static string Help(int index) { return $"Live when button {index + 1} is pressed. Anything may be connected; it passes through with its tree exactly as it arrived."; }

        protected override void SolveInstance(IGH_DataAccess access)
        {
            var output = new GH_Structure<IGH_Goo>();
            bool any = false;

            for (int i = 0; i < Params.Input.Count; i++)
            {
                if (!IsLive(i)) continue;
                GH_Structure<IGH_Goo> branch;
                // An input whose tree cannot be read is skipped and does not count toward any.
                if (!access.GetDataTree(i, out branch)) continue;

                foreach (GH_Path path in branch.Paths)
                    output.AppendRange(branch.get_Branch(path).OfType<IGH_Goo>(), path);
                any = true;
            }

            if (!any)
            {
                // The output is left unset when nothing is live; the Blank message only explains
                // the empty result.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                    "No input is live, so nothing is coming out. Press a button on the component to choose which input passes through; shift-click to add more.");
                return;
            }

            access.SetDataTree(0, output);
        }

        // ---------------------------------------------------------------- variable arity

        public bool CanInsertParameter(GH_ParameterSide side, int index) { return side == GH_ParameterSide.Input && Params.Input.Count < Most; }
        public bool CanRemoveParameter(GH_ParameterSide side, int index) { return side == GH_ParameterSide.Input && Params.Input.Count > Fewest; }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var p = new Param_GenericObject();
            p.Access = GH_ParamAccess.tree;
            p.Optional = true;  // an empty input must not dirty the solution
            // The inputs from index on move down one, and their bits with them.
            if (index < Params.Input.Count) _live = (_live & ((1 << index) - 1)) | ((_live >> index) << (index + 1));
            return p;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // The inputs after index move up one, and their bits with them.
            _live = (_live & ((1 << index) - 1)) | ((_live >> (index + 1)) << index);
            return true;
        }

        /// <summary>
        /// Empty or whitespace names count as generated and are renamed.
        /// </summary>
        static bool Generated(string name) { return string.IsNullOrWhiteSpace(name) || Regex.IsMatch(name, @"^Input \d+$"); }

        /// <summary>
        /// Keeps the names and help in step with the order. Only names we generated are
        /// replaced, so a user's rename survives. Bits past the last input are cleared.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                IGH_Param p = Params.Input[i];
                if (Generated(p.NickName) && Generated(p.Name))
                {
                    p.Name = "Input " + (i + 1);
                    p.NickName = "Input " + (i + 1);
                }
                p.Description = Help(i);
                p.Access = GH_ParamAccess.tree;
                p.Optional = true;
            }

            // With 3 inputs the mask is 0b111; at 31 or more every bit is kept, since 1 << 31
            // would overflow.
            int keep = Params.Input.Count >= 31 ? -1 : (1 << Params.Input.Count) - 1;
            _live &= keep;
        }

        const string KeyLive = "EelGateLive";

        public override bool Write(GH_IWriter writer)
        {
            // Written before the base so it sits alongside the component's own data.
            writer.SetInt32(KeyLive, _live);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int live = 0;
            // A missing key leaves the selection as it is; a negative stored value reads as
            // nothing live.
            if (reader.TryGetInt32(KeyLive, ref live)) _live = Math.Max(0, live);
            return base.Read(reader);
        }
    }
}
