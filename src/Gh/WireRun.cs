using Eel.Core;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Undo;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Eel.Gh
{
    /// <summary>
    /// One wire as it is laid out on the canvas: its ends, its style and the
    /// points it is drawn through.
    /// </summary>
    internal sealed class WireRun
    {
        public WireKey Key;
        public IGH_Param Source, Target;
        public WireStyle Style;

        public GH_ParamWireDisplay Display;
        /// <summary>
        /// True when either end is selected; which end it is comes from SourceSelected and
        /// TargetSelected.
        /// </summary>
        public bool Selected => SourceSelected || TargetSelected;

        /// <summary>
        /// Which end of the wire is selected, rather than just that something
        /// is.
        ///
        /// `Selected` is either. A gradient answers 'which way does this value
        /// flow', so a wire with only one end selected has to know WHICH one.
        /// </summary>
        public bool SourceSelected, TargetSelected;

        // Where the wire leaves its source and where it reaches its target.
        public PointF SourceGrip, TargetGrip;

        /// <summary>
        /// Only the corners the user placed; they do not include the grips.
        /// </summary>
        public List<PointF> Breaks;   // user-placed corners, in order
        /// <summary>
        /// The polyline as it is drawn, which can pass beyond the grips; the brush gradient is
        /// stretched over it.
        /// </summary>
        public List<PointF> Route;    // the points the polyline actually passes through
    }
}
