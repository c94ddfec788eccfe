using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using Eel.Gh.Legend;
using Eel.Gh.Licensing;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh
{
    /// <summary>
    /// The wire renderer: paints every wire as Eel's straight, routed run in place of
    /// Grasshopper's curve, with its colour, label and, on the selected wire, its handles.
    ///
    /// It joins the parts that draw on the canvas: the wire editor, the legend's floating key
    /// and the dimming of a colour isolation.
    /// </summary>
    internal static class WirePainter
    {
        /// <summary>Eel's straight runs instead of Grasshopper's curves; set by the Eel component.</summary>
        public static bool Enabled = true;

        /// <summary>Whether runs are routed around the component boxes.</summary>
        public static bool AvoidComponents = true;

        /// <summary>The corner radius of a wire that has none of its own.</summary>
        public static float DefaultCornerRadius = 8f;

        /// <summary>
        /// True only while the straight runs are switched on and the licence allows them.
        /// </summary>
        public static bool Active => Enabled && Licence.Allows;

        static readonly HashSet<GH_Canvas> Hooked = new HashSet<GH_Canvas>();
        static bool _attached;

        /// <summary>The skin's wire colours while they are hidden for a paint, else null.</summary>
        static Color[] _skin;

        /// <summary>The boxes the wires of a document route around; null without a document.</summary>
        public static ObstacleField Field(GH_Document document)
        {
            return document == null ? null : ObstacleField.Gather(document);
        }

        /// <summary>
        /// Hooks every canvas Grasshopper makes, and the one that may already exist, once.
        /// </summary>
        public static void Attach()
        {
            if (_attached) return;
            _attached = true;
            Instances.CanvasCreated += Hook;
            Hook(Instances.ActiveCanvas);
            Licence.Changed += () => Instances.ActiveCanvas?.Invalidate();
        }

        static void Hook(GH_Canvas canvas)
        {
            if (canvas == null || !Hooked.Add(canvas)) return;
            WireEditor.Attach(canvas);
            canvas.CanvasPrePaintWires += BeforeWires;
            canvas.CanvasPostPaintWires += AfterWires;
            canvas.CanvasPostPaintObjects += AfterObjects;
            canvas.CanvasPostPaintOverlay += LegendPanel.DrawOverlay;
        }

        /// <summary>Hides Grasshopper's own curves for this paint by making the skin's wire colours clear.</summary>
        static void BeforeWires(GH_Canvas canvas)
        {
            if (!Active) return;
            _skin = new[] { GH_Skin.wire_default, GH_Skin.wire_empty, GH_Skin.wire_selected_a, GH_Skin.wire_selected_b };
            GH_Skin.wire_default = GH_Skin.wire_empty = GH_Skin.wire_selected_a = GH_Skin.wire_selected_b = Color.Transparent;
        }

        static void AfterWires(GH_Canvas canvas)
        {
            if (_skin != null)
            {
                GH_Skin.wire_default = _skin[0];
                GH_Skin.wire_empty = _skin[1];
                GH_Skin.wire_selected_a = _skin[2];
                GH_Skin.wire_selected_b = _skin[3];
                _skin = null;
            }
            if (Active) PaintWires(canvas);
        }

        static void AfterObjects(GH_Canvas canvas)
        {
            if (Active) DimObjects(canvas);
        }

        /// <summary>
        /// Paints every wire in view along its route, with its label and, for the one selected
        /// wire, its handles. The canvas events call it once <see cref="Active"/> holds.
        /// </summary>
        internal static void PaintWires(GH_Canvas canvas)
        {
            GH_Document document = canvas?.Document;
            Graphics graphics = canvas?.Graphics;
            if (document == null || graphics == null) return;

            WireStore store = DocumentBinder.For(document);
            LegendComponent legend = LegendComponent.In(document);
            bool control = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                foreach (WireRun run in WireGraph.Runs(document, store, canvas.Viewport.VisibleRegion, Field(document)).ToList())
                {
                    if (run.Display == GH_ParamWireDisplay.hidden || run.Route == null || run.Route.Count < 2) continue;
                    Color? assigned = WireLabels.AutoColourFor(legend, run);
                    bool faint = run.Display == GH_ParamWireDisplay.faint || !WireIsolation.Matches(run.Style, assigned);
                    bool selected = WireEditor.IsSelected(run.Key);

                    using (GraphicsPath path = EelTheme.RoundedPath(run.Route, run.Style?.CornerRadius ?? DefaultCornerRadius, false))
                    using (Brush fill = WireBrushes.Fill(run, run.SourceGrip, run.TargetGrip, assigned))
                    {
                        if (selected)
                            using (var halo = new Pen(Color.FromArgb(150, Color.White), 6.5f) { LineJoin = LineJoin.Round })
                                graphics.DrawPath(halo, path);
                        // A faint wire keeps its colour at a fifth of its strength.
                        using (Brush faintFill = faint ? new SolidBrush(Color.FromArgb(50, (fill as SolidBrush)?.Color ?? EelTheme.Ink)) : null)
                        using (var pen = new Pen(faintFill ?? fill, selected ? 3.5f : 2.5f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                            graphics.DrawPath(pen, path);
                    }

                    string text = WireLabels.TextFor(legend, run);
                    if (!string.IsNullOrEmpty(text)) WireLabels.Draw(graphics, run, text);

                    if (WireEditor.Sole == run.Key && run.Style?.Locked != true) DrawHandles(graphics, run, control);
                }
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
            }
        }

        /// <summary>
        /// Filled dots add a break, hollow dots move one; with Control held the hollow ones
        /// are drawn as delete targets.
        /// </summary>
        static void DrawHandles(Graphics graphics, WireRun run, bool control)
        {
            foreach (WireHandle handle in WireHandles.Build(run.Route, run.Breaks))
            {
                PointF at = handle.Position;
                if (handle.Kind == WireHandleKind.Insert)
                {
                    using (var dot = new SolidBrush(EelTheme.Ink))
                        graphics.FillEllipse(dot, at.X - 3f, at.Y - 3f, 6f, 6f);
                    continue;
                }

                Color rim = control ? WireBrushes.Error : EelTheme.Ink;
                graphics.FillEllipse(Brushes.White, at.X - 4.5f, at.Y - 4.5f, 9f, 9f);
                using (var pen = new Pen(rim, 1.8f))
                {
                    graphics.DrawEllipse(pen, at.X - 4.5f, at.Y - 4.5f, 9f, 9f);
                    if (!control) continue;
                    graphics.DrawLine(pen, at.X - 2.2f, at.Y - 2.2f, at.X + 2.2f, at.Y + 2.2f);
                    graphics.DrawLine(pen, at.X - 2.2f, at.Y + 2.2f, at.X + 2.2f, at.Y - 2.2f);
                }
            }
        }

        /// <summary>
        /// While a colour is isolated, veils every object the kept wires do not join, except
        /// Eel's own components.
        /// </summary>
        internal static void DimObjects(GH_Canvas canvas)
        {
            GH_Document document = canvas?.Document;
            if (document == null || canvas.Graphics == null || !WireIsolation.Active) return;

            HashSet<System.Guid> lit = WireIsolation.LitObjects(document, DocumentBinder.For(document));
            using (var veil = new SolidBrush(Color.FromArgb(170, GH_Skin.canvas_back)))
            {
                foreach (IGH_DocumentObject obj in document.Objects)
                {
                    if (obj is Grasshopper.Kernel.Special.GH_Group || lit.Contains(obj.InstanceGuid) || WireIsolation.IsChrome(obj)) continue;
                    RectangleF box = obj.Attributes.Bounds;
                    box.Inflate(3f, 3f);
                    canvas.Graphics.FillRectangle(veil, box);
                }
            }
        }
    }
}
