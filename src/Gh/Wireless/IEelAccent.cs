using System.Drawing;

namespace Eel.Gh.Wireless
{
    /// <summary>Something with an optional accent colour.</summary>
    public interface IEelAccent
    {
        /// <summary>
        /// Null means no accent colour is set.
        /// </summary>
        Color? Accent { get; set; }
    }
}
