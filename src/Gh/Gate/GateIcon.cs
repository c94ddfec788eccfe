using System.Drawing;
using System.Drawing.Drawing2D;

namespace Eel.Gh.Gate
{
    /// <summary>
    /// The component icon: an accent wire coming in from the upper left and going on
    /// straight to the right, with an ink wire from the lower left stopping short.
    /// </summary>
    internal static class GateIcon
    {
        /// <summary>
        /// Rendered once at 24 px and shared by every Gate.
        /// </summary>
        static Bitmap _cached;

        public static Bitmap Bitmap { get { return _cached ?? (_cached = Render(24)); } }

        public static Bitmap Render(int size)
        {
            var bitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Coordinates are laid out on a 24-unit grid and scaled by u to the requested size.
            float u = size / 24f;

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);

                float outX = 12.4f * u, outY = 12f * u;

                using (var ink = new Pen(EelTheme.Ink, 1.9f * u) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                using (var accent = new Pen(EelTheme.Accent, 2.4f * u) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                using (var tip = new SolidBrush(EelTheme.Accent))
                {
                    // Both accent strokes start at the same point, so they join into one bent
                    // wire.
                    g.DrawLine(accent, outX, outY, 21.5f * u, outY);
                    g.DrawLine(accent, outX, outY, 3.4f * u, 4.6f * u);
                    g.DrawLine(ink, 11.2f * u, 14.2f * u, 3.4f * u, 19.4f * u);

                    // A dot capping the upper-left end of the accent wire.
                    g.FillEllipse(tip, 2f * u, 3.2f * u, 3f * u, 3f * u);
                }
            }

            return bitmap;
        }
    }
}
