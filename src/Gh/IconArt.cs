/*
 * Draws four 24-pixel component glyphs with GDI+ the first time each is read, then keeps the
 * bitmap for reuse. Each lazy property calls a renderer, which gets a transparent anti-aliased
 * canvas from NewCanvas and draws shapes laid out on a 24-unit grid multiplied by a scale factor.
 * Colours come from EelTheme, and rounded outlines come from its RoundedPolygon and Rounded
 * helpers.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Eel.Gh;

/// <summary>
/// Component glyphs drawn at runtime. Send pushes arcs out of an arrow-shaped tag;
/// receive draws them in from the other side.
/// </summary>
internal static class IconArt
{
    /// <summary>
    /// Each field stays null until its property is first read.
    /// </summary>
    private static Bitmap _send;
    private static Bitmap _receive;
    private static Bitmap _sticky;
    private static Bitmap _legend;

    /// <summary>
    /// The ?? assignment renders only once, so every caller gets the same Bitmap instance.
    /// </summary>
    public static Bitmap Send => _send ?? (_send = RenderWireless(24, sending: true));
    public static Bitmap Receive => _receive ?? (_receive = RenderWireless(24, sending: false));
    public static Bitmap Sticky => _sticky ?? (_sticky = RenderSticky(24));
    public static Bitmap Legend => _legend ?? (_legend = RenderLegend(24));

    /// <summary>
    /// The caller owns both the bitmap and the Graphics. Scale maps the 24-unit grid to pixels: a
    /// size of 48 gives a scale of 2, so grid coordinate 12 lands on pixel 24.
    /// </summary>
    private static Bitmap NewCanvas(int size, out Graphics graphics, out float scale)
    {
        var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
        graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Clearing to transparent keeps every unpainted pixel see-through.
        graphics.Clear(Color.Transparent);
        scale = size / 24f;
        return bitmap;
    }

    private static Bitmap RenderWireless(int size, bool sending)
    {
        var bitmap = NewCanvas(size, out Graphics g, out float s);
        // The Graphics from NewCanvas is disposed here, before the bitmap is returned.
        using (g)
        using (var fill = new SolidBrush(EelTheme.Ink))
        using (var wash = new Pen(EelTheme.Accent, 1.9f * s) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            // An arrow-shaped tag with rounded corners.
            float middle = 12f * s;
            // The tag spans y 7 to 17 around a middle of 12, and head is how far the corners next
            // to the tip sit from it.
            float top = 7f * s, bottom = 17f * s, head = 4f * s;
            float left, right;
            if (sending)
            {
                // The send tag's tip is at x 2.5 and its flat end is at x 12.5.
                left = 2.5f * s;
                right = 12.5f * s;
                g.FillPath(fill, EelTheme.RoundedPolygon(new[]
                {
                    new PointF(left, middle), new PointF(left + head, top),
                    new PointF(right, top), new PointF(right, bottom), new PointF(left + head, bottom),
                }, 1.6f * s));

                // Three nested arcs leaving the tag's flat end.
                for (int ring = 1; ring <= 3; ring++)
                {
                    // At scale 1 the radii are 2.4, 4.8 and 7.2, all centred on the flat end, so
                    // the outer arc reaches x 19.7.
                    float radius = ring * 2.4f * s;
                    // Starting at -42 and sweeping 84 degrees centres each arc on 0 degrees, so
                    // the arcs open to the right.
                    g.DrawArc(wash, right - radius, middle - radius, radius * 2, radius * 2, -42f, 84f);
                }
            }
            else
            {
                // The receive tag mirrors the send tag: its tip is at x 21.5 and its flat end is
                // at x 11.5.
                left = 11.5f * s;
                right = 21.5f * s;
                g.FillPath(fill, EelTheme.RoundedPolygon(new[]
                {
                    new PointF(right, middle), new PointF(right - head, bottom),
                    new PointF(left, bottom), new PointF(left, top), new PointF(right - head, top),
                }, 1.6f * s));

                for (int ring = 1; ring <= 3; ring++)
                {
                    float radius = ring * 2.4f * s;
                    // Starting at 138 and sweeping 84 degrees centres each arc on 180 degrees, so
                    // the arcs open leftward and the outer one reaches x 4.3.
                    g.DrawArc(wash, left - radius, middle - radius, radius * 2, radius * 2, 138f, 84f);
                }
            }
        }
        return bitmap;
    }

    /// A stack of rounded bullets, each followed by a line, like a list.
    private static Bitmap RenderLegend(int size)
    {
        Bitmap bitmap = NewCanvas(size, out Graphics graphics, out float s);
        using (graphics)
        using (var fill = new SolidBrush(EelTheme.Accent))
        using (var wash = new Pen(EelTheme.Ink, 1.9f * s) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            for (int row = 0; row < 3; row++)
            {
                // The row centres fall at y 6.5, 12 and 17.5.
                float y = (6.5f + row * 5.5f) * s;
                using (var slip = EelTheme.Rounded(new RectangleF(3.4f * s, y - 1.9f * s, 3.8f * s, 3.8f * s), 1.1f * s))
                    graphics.FillPath(fill, slip);
                // The last line stops at 16.5 instead of 20.6, which leaves the list ragged.
                graphics.DrawLine(wash, 10f * s, y, (row == 2 ? 16.5f : 20.6f) * s, y);
            }
        }
        return bitmap;
    }

    /// A note with a folded corner.
    private static Bitmap RenderSticky(int size)
    {
        Bitmap bitmap = NewCanvas(size, out Graphics graphics, out float s);
        using (graphics)
        using (var paper = new Pen(EelTheme.Ink, 1.9f * s) { LineJoin = LineJoin.Round })
        using (var fold = new Pen(EelTheme.Ink, 1.6f * s) { LineJoin = LineJoin.Round })
        using (var ink = new Pen(EelTheme.Accent, 1.8f * s) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            float left = 3.6f * s, top = 3.6f * s, right = 20.4f * s, bottom = 20.4f * s, foldDepth = 5.6f * s;
            var outline = new GraphicsPath();
            // The path is left open, so the diagonal between the last point and the first is never
            // drawn.
            outline.AddLines(new[]
            {
                new PointF(right - foldDepth, top), new PointF(left, top), new PointF(left, bottom),
                new PointF(right, bottom), new PointF(right, top + foldDepth),
            });
            graphics.DrawPath(paper, outline);
            outline.Dispose();
            // These lines draw the crease: down from the cut's top end, then across to the right
            // edge.
            graphics.DrawLines(fold, new[]
            {
                new PointF(right - foldDepth, top), new PointF(right - foldDepth, top + foldDepth),
                new PointF(right, top + foldDepth),
            });
            // Two lines of text, the second shorter.
            graphics.DrawLine(ink, left + 3.2f * s, 11.4f * s, right - 3.2f * s, 11.4f * s);
            // This line ends 3.4 units before the one above it.
            graphics.DrawLine(ink, left + 3.2f * s, 15.4f * s, right - 6.6f * s, 15.4f * s);
        }
        return bitmap;
    }
}
