// Stands in for Grasshopper: the canvas control, its viewport and interactions, and the editor window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

    /// <summary>The canvas colours.</summary>
    public static class GH_Skin
    {
        public static Color canvas_back = Color.FromArgb(212, 208, 200);
        public static Color wire_default = Color.FromArgb(150, 0, 0, 0);
        public static Color wire_empty = Color.FromArgb(180, 255, 60, 0);
        public static Color wire_selected_a = Color.FromArgb(125, 210, 40);
        public static Color wire_selected_b = Color.FromArgb(50, 0, 0);
    }

    /// <summary>Which part of the canvas is on screen, and how large.</summary>
    public class GH_Viewport
    {
        private readonly Control _control;
        internal GH_Viewport(Control control) { _control = control; }

        public float Zoom { get; set; } = 1f;
        public PointF Offset { get; set; }

        public PointF UnprojectPoint(PointF control) => new PointF((control.X - Offset.X) / Zoom, (control.Y - Offset.Y) / Zoom);

        public RectangleF VisibleRegion
        {
            get
            {
                var corner = UnprojectPoint(PointF.Empty);
                return new RectangleF(corner, new SizeF(_control.Width / Zoom, _control.Height / Zoom));
            }
        }

        internal Matrix Transform
        {
            get
            {
                var matrix = new Matrix();
                matrix.Translate(Offset.X, Offset.Y);
                matrix.Scale(Zoom, Zoom);
                return matrix;
            }
        }
    }

    /// <summary>The document canvas: it paints a document by channel and hands the mouse and keys on.</summary>
    public class GH_Canvas : UserControl
    {
        public delegate void CanvasPrePaintWiresEventHandler(GH_Canvas sender);
        public delegate void CanvasPostPaintWiresEventHandler(GH_Canvas sender);
        public delegate void CanvasPostPaintObjectsEventHandler(GH_Canvas sender);
        public delegate void CanvasPostPaintOverlayEventHandler(GH_Canvas sender);

        private GH_Document _document;
        private IGH_Attributes _captured;
        private Point? _panFrom;
        private PointF _dragFrom;
        private List<KeyValuePair<IGH_DocumentObject, PointF>> _dragged;
        private bool _moved;

        public GH_Canvas()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            Viewport = new GH_Viewport(this);
            Instances.OnCanvasCreated(this);
        }

        public event CanvasPrePaintWiresEventHandler CanvasPrePaintWires;
        public event CanvasPostPaintWiresEventHandler CanvasPostPaintWires;
        public event CanvasPostPaintObjectsEventHandler CanvasPostPaintObjects;
        public event CanvasPostPaintOverlayEventHandler CanvasPostPaintOverlay;

        public GH_Viewport Viewport { get; }
        public Graphics Graphics { get; private set; }
        public bool ValidGraphics => Graphics != null;
        public GH_AbstractInteraction ActiveInteraction { get; set; }

        public GH_Document Document
        {
            get => _document;
            set { _document = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintDocument(e.Graphics);
        }

        /// <summary>Draws the document: groups, then wires, then objects, then the overlay.</summary>
        public void PaintDocument(Graphics graphics)
        {
            graphics.Clear(GH_Skin.canvas_back);
            var document = _document;
            if (document == null) return;
            Graphics = graphics;
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Transform = Viewport.Transform;
                var objects = document.Objects.ToList();
                foreach (var group in objects.OfType<GH_Group>()) group.Attributes.RenderToCanvas(this, GH_CanvasChannel.Groups);
                var plain = objects.Where(o => !(o is GH_Group)).ToList();
                CanvasPrePaintWires?.Invoke(this);
                foreach (var obj in plain) obj.Attributes.PerformLayout();
                foreach (var obj in plain) obj.Attributes.RenderToCanvas(this, GH_CanvasChannel.Wires);
                CanvasPostPaintWires?.Invoke(this);
                foreach (var obj in plain) obj.Attributes.RenderToCanvas(this, GH_CanvasChannel.Objects);
                CanvasPostPaintObjects?.Invoke(this);
                graphics.ResetTransform();
                CanvasPostPaintOverlay?.Invoke(this);
            }
            finally
            {
                Graphics = null;
            }
        }

        private IGH_DocumentObject ObjectAt(PointF point)
            => _document?.Objects.Reverse().FirstOrDefault(o => o.Attributes.IsPickRegion(point));

        private void Select(IEnumerable<IGH_DocumentObject> objects)
        {
            foreach (var obj in _document.Objects) obj.Attributes.Selected = false;
            foreach (var obj in objects) obj.Attributes.Selected = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            Instances.ActiveCanvas = this;
            var before = ActiveInteraction;
            base.OnMouseDown(e);
            var mouse = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null)
            {
                if (ActiveInteraction == before) Answer(ActiveInteraction.RespondToMouseDown(this, mouse));
                return;
            }
            if (_document == null) return;
            if (e.Button == MouseButtons.Middle) { _panFrom = e.Location; return; }

            var hit = ObjectAt(mouse.CanvasLocation);
            if (e.Button == MouseButtons.Right)
            {
                if (hit == null) return;
                var menu = new ContextMenuStrip();
                hit.AppendMenuItems(menu);
                menu.Show(this, e.Location);
                return;
            }
            if (e.Button != MouseButtons.Left) return;

            var modifiers = ModifierKeys;
            if (hit == null)
            {
                if ((modifiers & (Keys.Shift | Keys.Control)) == 0) Select(Enumerable.Empty<IGH_DocumentObject>());
                Invalidate();
                return;
            }

            var response = hit.Attributes.RespondToMouseDown(this, mouse);
            if (response == GH_ObjectResponse.Capture) _captured = hit.Attributes;
            if (response != GH_ObjectResponse.Ignore || ActiveInteraction != null) { Invalidate(); return; }

            if ((modifiers & Keys.Shift) != 0) hit.Attributes.Selected = true;
            else if ((modifiers & Keys.Control) != 0) hit.Attributes.Selected = false;
            else if (!hit.Attributes.Selected) Select(new[] { hit });

            _dragFrom = mouse.CanvasLocation;
            _dragged = _document.SelectedObjects().Select(o => new KeyValuePair<IGH_DocumentObject, PointF>(o, o.Attributes.Pivot)).ToList();
            _moved = false;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var mouse = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null) { Answer(ActiveInteraction.RespondToMouseMove(this, mouse)); return; }
            if (_panFrom.HasValue)
            {
                Viewport.Offset = new PointF(Viewport.Offset.X + e.X - _panFrom.Value.X, Viewport.Offset.Y + e.Y - _panFrom.Value.Y);
                _panFrom = e.Location;
                Invalidate();
                return;
            }
            if (_captured != null) { _captured.RespondToMouseMove(this, mouse); Invalidate(); return; }
            if (_dragged == null || e.Button != MouseButtons.Left) return;
            float dx = mouse.CanvasLocation.X - _dragFrom.X, dy = mouse.CanvasLocation.Y - _dragFrom.Y;
            foreach (var pair in _dragged) pair.Key.Attributes.Pivot = new PointF(pair.Value.X + dx, pair.Value.Y + dy);
            _moved = _moved || dx != 0 || dy != 0;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var mouse = new GH_CanvasMouseEvent(Viewport, e);
            _panFrom = null;
            if (ActiveInteraction != null) { Answer(ActiveInteraction.RespondToMouseUp(this, mouse)); return; }
            if (_captured != null) { _captured.RespondToMouseUp(this, mouse); _captured = null; Invalidate(); return; }
            if (_dragged != null && _moved)
            {
                var moved = _dragged.Select(p => new KeyValuePair<IGH_DocumentObject, PointF>(p.Key, p.Key.Attributes.Pivot)).ToList();
                foreach (var pair in _dragged) pair.Key.Attributes.Pivot = pair.Value;
                _document.UndoUtil.RecordPivotEvent("Drag", moved.Select(p => p.Key));
                foreach (var pair in moved) pair.Key.Attributes.Pivot = pair.Value;
            }
            _dragged = null;
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var mouse = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction == null) ObjectAt(mouse.CanvasLocation)?.Attributes.RespondToMouseDoubleClick(this, mouse);
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            var at = Viewport.UnprojectPoint(e.Location);
            Viewport.Zoom = Math.Max(0.1f, Math.Min(5f, Viewport.Zoom * (e.Delta > 0 ? 1.15f : 1 / 1.15f)));
            Viewport.Offset = new PointF(e.X - at.X * Viewport.Zoom, e.Y - at.Y * Viewport.Zoom);
            Invalidate();
        }

        private void Answer(GH_ObjectResponse response)
        {
            if (response == GH_ObjectResponse.Release) ActiveInteraction = null;
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData) => true;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (ActiveInteraction != null) { Answer(ActiveInteraction.RespondToKeyDown(this, e)); return; }
            if (_document == null || !e.Control) return;
            switch (e.KeyCode)
            {
                case Keys.Z: _document.UndoServer.Undo(); break;
                case Keys.Y: _document.UndoServer.Redo(); break;
                case Keys.C: Copy(); break;
                case Keys.V: Paste(); break;
                default: return;
            }
            Invalidate();
        }

        /// <summary>Puts the selected objects on the clipboard as archive text.</summary>
        public void Copy()
        {
            var selected = _document?.SelectedObjects();
            if (selected == null || selected.Count == 0) return;
            var archive = new GH_Archive();
            archive.AppendObject(new GH_ObjectSet(selected), "Clipboard");
            Clipboard.SetText(archive.Serialize_Xml());
        }

        /// <summary>Adds the clipboard's objects under new ids, a little offset, as one undo step.</summary>
        public void Paste()
        {
            if (_document == null || !Clipboard.ContainsText()) return;
            var archive = new GH_Archive();
            var holder = new GH_Document();
            if (!archive.Deserialize_Xml(Clipboard.GetText()) || !archive.ExtractObject(holder, "Clipboard")) return;
            var pasted = holder.Release();
            foreach (var obj in pasted)
            {
                obj.InstanceGuid = Guid.NewGuid();
                if (obj is IGH_Component component)
                    foreach (var param in component.Params.Input.Concat(component.Params.Output)) param.InstanceGuid = Guid.NewGuid();
                obj.Attributes.Pivot = new PointF(obj.Attributes.Pivot.X + 20, obj.Attributes.Pivot.Y + 20);
            }
            _document.UndoUtil.RecordAddObjectEvent("Paste", pasted);
            Select(Enumerable.Empty<IGH_DocumentObject>());
            _document.AddObjects(pasted, true);
            foreach (var obj in pasted) obj.Attributes.Selected = true;
            _document.NewSolution(false);
        }
    }
}

namespace Grasshopper.GUI.Canvas.Interaction
{
    /// <summary>Something that takes the mouse and keys from the canvas until it lets go.</summary>
    public abstract class GH_AbstractInteraction
    {
        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, bool deleteSelf = true)
        {
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.GUI
{
    /// <summary>A mouse event, with its place in canvas units as well as on the control.</summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
        {
            CanvasLocation = viewport.UnprojectPoint(e.Location);
            Button = e.Button;
        }

        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }

    /// <summary>The editor window: the canvas and a status bar.</summary>
    public class GH_DocumentEditor : Form
    {
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel("Ready");

        public GH_DocumentEditor()
        {
            Text = "Grasshopper";
            ClientSize = new Size(1000, 700);
            var bar = new StatusStrip();
            bar.Items.Add(_status);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill };
            Controls.Add(Canvas);
            Controls.Add(bar);
            Instances.DocumentEditor = this;
            Instances.ActiveCanvas = Canvas;
        }

        public GH_Canvas Canvas { get; }
        public string StatusText => _status.Text;

        public void SetStatusBarEvent(GH_RuntimeMessage message) => _status.Text = message?.Message ?? string.Empty;
    }

    /// <summary>A text box inside a drop-down menu.</summary>
    public class GH_MenuTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);

        private readonly ToolStripTextBox _box;

        public GH_MenuTextBox(ToolStripDropDown menu, string text, bool lockOnFocus)
        {
            _box = new ToolStripTextBox { Text = text ?? string.Empty, AutoSize = false, Width = 180 };
            _box.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            menu.Items.Add(_box);
        }

        public event KeyDownEventHandler KeyDown;
        public string Text { get => _box.Text; set => _box.Text = value; }
    }
}
