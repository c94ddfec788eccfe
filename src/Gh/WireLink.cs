using System.Collections.Generic;
using System.Drawing;
using Eel.Core;

namespace Eel.Gh
{
    /// <summary>
    /// One wire: what it is, where it runs, and whether it runs straight.
    /// </summary>
    struct WireLink
    {
        public WireKey Key;
        public PointF From;
        public PointF To;

        /// <summary>
        /// The points between From and To along the wire.
        /// </summary>
        public List<PointF> Breaks;

        /// <summary>
        /// True when the wire runs straight from From to To.
        /// </summary>
        public bool Direct;
    }
}
