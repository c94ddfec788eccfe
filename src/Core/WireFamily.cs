using System.Drawing;

namespace Eel.Core
{
    /// <summary>
    /// Which kind of data a wire carries.
    /// </summary>
    public enum WireFamily
    {
        /// <summary>
        /// Zero, so a default value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Value, Boolean, Text, Point, Vector, Plane, Curve,
        Surface, Brep, SubD, Mesh, Transform,
        Display, Annotation, Document
    }
}
