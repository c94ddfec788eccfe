using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// Where a wire runs: its two ends and the breaks along it.
    /// </summary>
    public struct WireEnds
    {
        public PointF From;
        public PointF To;
        /// <summary>
        /// The points between the two ends along the wire.
        /// </summary>
        public List<PointF> Breaks;
        /// <summary>
        /// True when the wire runs straight from end to end.
        /// </summary>
        public bool Straight;
    }
}
