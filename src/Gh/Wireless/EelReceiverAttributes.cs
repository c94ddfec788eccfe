/*
 * Draws a receiver's tag with a menu button before its colour swatch. A left click on the button
 * lists the channels named by senders in the same document, so the receiver can be tuned to one of
 * them or cleared. A shared timer eases the button's arrow from pointing down to pointing up while
 * the menu is open, and back once it closes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Eel.Gh.Wireless
{
    public class EelReceiverAttributes : WirelessAttributes
    {
        /// <summary>
        /// At the 26-unit tag height, the top offset of 5 used in Layout leaves 5 units above and
        /// below this square.
        /// </summary>
        const int MenuSize = 16;

        readonly EelReceiver _owner;
        RectangleF _menu;
        /// <summary>
        /// Arrow turn from 0, pointing down, to 1, turned 180 degrees to point up; the timer eases
        /// it toward _wantOpen.
        /// </summary>
        float _open;
        bool _wantOpen;
        Timer _timer;

        public EelReceiverAttributes(EelReceiver owner) : base(owner)
        {
            _owner = owner;
        }

        protected override bool PointsLeft { get { return false; } }
        /// <summary>
        /// Reserves room ahead of the swatch for the menu button and a gap.
        /// </summary>
        protected override float LeadingWidth { get { return MenuSize + Gap; } }

        protected override void Layout()
        {
            base.Layout();
            // Needs the Bounds set by base.Layout. The button fills the LeadingWidth that the base
            // leaves free at Left + Pad, with Gap before the swatch.
            _menu = new RectangleF(Bounds.Left + Pad, Bounds.Top + 5, MenuSize, MenuSize);
        }

        protected override void RenderExtras(GH_Canvas canvas, Graphics graphics)
        {
            using (var path = EelTheme.Rounded(_menu, 3.0f))
            using (var fill = new SolidBrush(EelTheme.Recess))
            using (var edge = new Pen(EelTheme.RecessEdge, 1.1f) { LineJoin = LineJoin.Round })
            {
                graphics.FillPath(fill, path);
                graphics.DrawPath(edge, path);
            }

            var state = graphics.Save();
            try
            {
                float cx = _menu.X + _menu.Width * 0.5f;
                float cy = _menu.Y + _menu.Height * 0.5f;

                graphics.TranslateTransform(cx, cy);
                // Rotating about the button centre turns the arrow in place; at _open 0.5 it lies
                // sideways.
                graphics.RotateTransform(180.0f * _open);

                using (var brush = new SolidBrush(Color.FromArgb(255, 224, 240, 234)))
                {
                    graphics.FillPolygon(brush, new PointF[]
                    {
                        new PointF(-3.6f, -1.8f),
                        new PointF(3.6f, -1.8f),
                        new PointF(0.0f, 2.6f)
                    });
                }
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Tested before the base handler, so a click on the button is consumed here.
            if (e.Button == MouseButtons.Left && _menu.Contains(e.CanvasLocation))
            {
                ShowChannels(sender);
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDown(sender, e);
        }

        void ShowChannels(GH_Canvas canvas)
        {
            // With no document, Channels returns an empty list and the menu holds only the
            // disabled notice.
            var channels = WirelessRegistry.Channels(_owner.OnPingDocument());
            var menu = new ContextMenuStrip();

            if (channels.Count == 0)
            {
                menu.Items.Add(new ToolStripMenuItem("No senders in this document") { Enabled = false });
            }
            else
            {
                foreach (var channel in channels)
                {
                    var name = channel;
                    // Ticks the current channel, ignoring case, so "Pts" matches "pts".
                    var entry = new ToolStripMenuItem(name)
                    {
                        Checked = string.Equals(_owner.Channel, name, StringComparison.OrdinalIgnoreCase)
                    };
                    entry.Click += (s, a) => _owner.Tune(name);
                    menu.Items.Add(entry);
                }

                menu.Items.Add(new ToolStripSeparator());

                var none = new ToolStripMenuItem("None") { Enabled = !string.IsNullOrEmpty(_owner.Channel) };
                none.Click += (s, a) => _owner.Tune(string.Empty);
                menu.Items.Add(none);
            }

            // Any close, with or without a pick, turns the arrow back.
            menu.Closed += (s, a) => Animate(canvas, false);
            WirePalette.DisposeOnClose(menu);

            Animate(canvas, true);
            menu.Show(canvas, canvas.PointToClient(Control.MousePosition));
        }

        /// <summary>
        /// Each 15 ms tick moves _open 35% of the remaining way. Opening from 0 gives 0.35, 0.58,
        /// 0.73, and after 11 ticks, about 165 ms, the gap is under 0.01, so _open snaps to the
        /// target and the timer stops. A call made mid-run only changes the target.
        /// </summary>
        void Animate(GH_Canvas canvas, bool open)
        {
            _wantOpen = open;

            if (_timer == null)
            {
                _timer = new Timer { Interval = 15 };
                _timer.Tick += (s, a) =>
                {
                    float target = _wantOpen ? 1.0f : 0.0f;
                    _open += (target - _open) * 0.35f;

                    if (Math.Abs(target - _open) < 0.01f)
                    {
                        _open = target;
                        _timer.Stop();
                    }

                    canvas?.Invalidate();
                };
            }

            _timer.Start();
        }
    }
}
