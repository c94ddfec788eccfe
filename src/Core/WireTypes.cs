/*
 * Sorts data-type names into wire families and gives each family a display name and a place in a
 * shown list. FamilyOf looks the trimmed name up in a case-insensitive table of exact names, then
 * tries an ordered list of name fragments, and returns Unknown when neither matches. NameOf turns
 * a family into its label, with any value it doesn't list, Unknown included, shown as Other.
 * Ordered holds the fifteen named families in display order and leaves Unknown out.
 */
using System;
using System.Collections.Generic;

namespace Eel.Core {
  /// <summary>
  /// Shared read-only lookups with no instance state; every member is static.
  /// </summary>
  public static class WireTypes {
    // Type names mapped to the family of wire that carries them.
    static readonly Dictionary<string, WireFamily> Known = new Dictionary<string, WireFamily>(StringComparer.OrdinalIgnoreCase) {
      {"Number",WireFamily.Value},{"Integer",WireFamily.Value},{"Boolean",WireFamily.Boolean},{"Complex",WireFamily.Value},{"Domain",WireFamily.Value},{"Domain²",WireFamily.Value},{"Interval",WireFamily.Value},
      {"Text",WireFamily.Text},
      {"Point",WireFamily.Point},{"Vector",WireFamily.Vector},{"Point Cloud",WireFamily.Point},
      {"Plane",WireFamily.Plane},
      {"Curve",WireFamily.Curve},{"Line",WireFamily.Curve},{"Arc",WireFamily.Curve},{"Circle",WireFamily.Curve},{"Rectangle",WireFamily.Curve},{"Polyline",WireFamily.Curve},
      {"Surface",WireFamily.Surface},
      {"Brep",WireFamily.Brep},{"Extrusion",WireFamily.Brep},{"Box",WireFamily.Brep},{"Generic geometry",WireFamily.Brep},
      {"SubD",WireFamily.SubD},
      {"Mesh",WireFamily.Mesh},{"Meshface",WireFamily.Mesh},
      {"Transform",WireFamily.Transform},{"Matrix",WireFamily.Transform},{"Field",WireFamily.Transform},
      {"Colour",WireFamily.Display},{"Color",WireFamily.Display},{"Colour Gradient",WireFamily.Display},{"Colour Stop",WireFamily.Display},
      {"Display Colour",WireFamily.Display},{"Object Material",WireFamily.Display},{"Linetype",WireFamily.Display},{"Light",WireFamily.Display},{"Print Colour",WireFamily.Display},{"Print Width",WireFamily.Display},
      {"Text Dot",WireFamily.Annotation},{"Text Entity",WireFamily.Annotation},{"Leader",WireFamily.Annotation},{"Hatch",WireFamily.Annotation},{"Hatch Line",WireFamily.Annotation},{"Font",WireFamily.Annotation},
      {"Guid",WireFamily.Document},{"Group",WireFamily.Document},{"Block Instance",WireFamily.Document},{"View",WireFamily.Document},{"Model Viewport",WireFamily.Document},{"Layout Viewport",WireFamily.Document},{"Detail View",WireFamily.Document},{"Model Object",WireFamily.Document},
      {"Path",WireFamily.Document},{"Culture",WireFamily.Document},{"Time",WireFamily.Document},{"Unit System",WireFamily.Document},{"Location",WireFamily.Document},{"Earth Location",WireFamily.Document},
    };

    // Fragments of type names tried, in order, when a name isn't known outright.
    static readonly KeyValuePair<string, WireFamily>[] Hints = new[] {
      new KeyValuePair<string, WireFamily>("Dimension", WireFamily.Annotation),
      new KeyValuePair<string, WireFamily>("Annotation", WireFamily.Annotation),
      new KeyValuePair<string, WireFamily>("Centermark", WireFamily.Annotation),
      new KeyValuePair<string, WireFamily>("Leader", WireFamily.Annotation),
      new KeyValuePair<string, WireFamily>("Attributes", WireFamily.Display),
      new KeyValuePair<string, WireFamily>("Settings", WireFamily.Document),
      new KeyValuePair<string, WireFamily>("Colour", WireFamily.Display),
      new KeyValuePair<string, WireFamily>("Color", WireFamily.Display),
      new KeyValuePair<string, WireFamily>("Curve", WireFamily.Curve),
      new KeyValuePair<string, WireFamily>("Mesh", WireFamily.Mesh),
      new KeyValuePair<string, WireFamily>("Point", WireFamily.Point),
    };

    public static WireFamily FamilyOf(string typeName) {
      // Null, empty or whitespace-only names give Unknown without any lookup.
      if (string.IsNullOrWhiteSpace(typeName)) return WireFamily.Unknown;
      // Trimming lets " Point Cloud " match the exact entry for Point Cloud.
      var name = typeName.Trim();
      // The exact table ignores case, so "mesh" and "MESH" both give Mesh.
      if (Known.TryGetValue(name, out var family)) return family;
      // The first fragment found anywhere in the name wins, so order matters: "Linear Dimension"
      // gives Annotation, "Colour Settings" gives Document because Settings is tried before
      // Colour, and "Mesh Point" gives Mesh because Mesh is tried before Point.
      foreach (var hint in Hints) if (name.IndexOf(hint.Key, StringComparison.OrdinalIgnoreCase) >= 0) return hint.Value;
      // Names matching neither the table nor any fragment, such as "Tree", end here and fall under
      // Other when displayed.
      return WireFamily.Unknown;
    }

    // A family's display name.
    public static string NameOf(WireFamily family) => family switch {
      WireFamily.Value => "Numbers",
      WireFamily.Boolean => "Booleans",
      WireFamily.Text => "Text",
      WireFamily.Point => "Points",
      WireFamily.Vector => "Vectors",
      WireFamily.Plane => "Planes",
      WireFamily.Curve => "Curves",
      WireFamily.Surface => "Surfaces",
      WireFamily.Brep => "Solids",
      WireFamily.SubD => "SubD",
      WireFamily.Mesh => "Meshes",
      WireFamily.Transform => "Transforms",
      WireFamily.Display => "Display",
      WireFamily.Annotation => "Annotation",
      WireFamily.Document => "Document",
      _ => "Other",
    };

    // In the order a list of them is shown.
    public static readonly WireFamily[] Ordered = {
      WireFamily.Value, WireFamily.Boolean, WireFamily.Text,
      WireFamily.Point, WireFamily.Vector, WireFamily.Plane,
      WireFamily.Curve, WireFamily.Surface, WireFamily.Brep, WireFamily.SubD, WireFamily.Mesh,
      WireFamily.Transform, WireFamily.Display, WireFamily.Annotation, WireFamily.Document,
    };
  }
}
