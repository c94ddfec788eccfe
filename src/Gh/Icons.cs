using System.Drawing;
using System.Reflection;

namespace Eel.Gh;

/// <summary>
/// Bitmap icons embedded in the assembly's resources, each loaded at most once.
/// </summary>
internal static class Icons
{
    private static Bitmap _mark;
    /// <summary>
    /// The tried flags record that a load was attempted, so a missing resource is looked up only
    /// once instead of on every access.
    /// </summary>
    private static bool _triedMark;
    private static Bitmap _large;
    private static bool _triedLarge;

    /// <summary>The 24 px mark.</summary>
    public static Bitmap Mark => _triedMark ? _mark : (_triedMark = true, _mark = Load("icon24")).Item2;

    /// <summary>The 48 px mark, falling back to <see cref="Mark"/>.</summary>
    public static Bitmap Large => _triedLarge
        ? (_large ?? Mark)
        : (_triedLarge = true, _large = Load("mark48")).Item2 ?? Mark;

    private static Bitmap Load(string name)
    {
        // Not disposed: GDI+ reads a bitmap's stream for as long as the bitmap lives, and these
        // live as long as the plug-in.
        var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("Eel.Resources." + name + ".png");
        // A missing resource yields null rather than throwing; Large then falls back to Mark.
        return stream == null ? null : new Bitmap(stream);
    }
}
