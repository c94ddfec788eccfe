using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Eel.Gh
{
    /// <summary>
    /// The named colours a wire, a legend family, a sticky note or a wireless tag can be given.
    /// The first is the fallback for an unknown name; the second is a new sticky note's colour.
    /// </summary>
    internal static class WirePalette
    {
        public static readonly IReadOnlyList<KeyValuePair<string, Color>> Swatches = new[]
        {
            Named("Graphite", 84, 90, 96),
            Named("Slate", 112, 128, 144),
            Named("Citron", 196, 190, 40),
            Named("Gold", 222, 168, 28),
            Named("Teal", 0, 150, 136),
            Named("Cyan", 0, 186, 210),
            Named("Sky", 92, 170, 232),
            Named("Blue", 40, 98, 218),
            Named("Indigo", 76, 70, 178),
            Named("Violet", 142, 92, 212),
            Named("Purple", 160, 58, 170),
            Named("Moss", 108, 140, 58),
            Named("Fuchsia", 222, 62, 182),
            Named("Rose", 232, 92, 120),
            Named("Magenta", 196, 0, 118),
        };

        /// <summary>A small square of the colour, with a dark rim, for a menu item.</summary>
        public static Bitmap Swatch(Color colour, int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var fill = new SolidBrush(colour))
            using (var rim = new Pen(EelTheme.RecessEdge))
            {
                graphics.FillRectangle(fill, 1, 1, size - 2, size - 2);
                graphics.DrawRectangle(rim, 1, 1, size - 3, size - 3);
            }
            return bitmap;
        }

        /// <summary>
        /// Frees a shown menu, and the swatch images on its items, once it has closed: a message
        /// later, since a clicked item's own handling is still running when its menu closes.
        /// </summary>
        public static void DisposeOnClose(ToolStripDropDown menu)
        {
            menu.Closed += (s, e) => menu.BeginInvoke((System.Action)(() =>
            {
                foreach (ToolStripItem item in menu.Items) item.Image?.Dispose();
                menu.Dispose();
            }));
        }

        private static KeyValuePair<string, Color> Named(string name, int r, int g, int b)
            => new KeyValuePair<string, Color>(name, Color.FromArgb(r, g, b));
    }
}
