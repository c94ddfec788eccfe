using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Eel.Gh
{
    /// <summary>
    /// The base of Eel's component faces: Grasshopper's box with the component's own extras
    /// drawn over it.
    /// </summary>
    public abstract class EelAttributes : GH_ComponentAttributes
    {
        protected EelAttributes(IGH_Component owner) : base(owner)
        {
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects) RenderExtras(canvas, graphics);
        }

        /// <summary>Drawn over the component once its box is painted.</summary>
        protected virtual void RenderExtras(GH_Canvas canvas, Graphics graphics)
        {
        }

        /// <summary>
        /// Moves every output right by the amount, onto a widened right edge. The body between
        /// the inputs and the outputs is then the owner's to draw, so the base icon is left out.
        /// </summary>
        protected void ShiftOutputs(float amount)
        {
            foreach (IGH_Param output in Owner.Params.Output)
            {
                var attributes = output.Attributes;
                if (attributes == null) continue;
                var bounds = attributes.Bounds;
                bounds.Offset(amount, 0f);
                attributes.Pivot = new PointF(attributes.Pivot.X + amount, attributes.Pivot.Y);
                attributes.Bounds = bounds;
            }
            m_innerBounds = RectangleF.Empty;
        }
    }
}
