using System.Collections.Generic;
using System.Drawing;

namespace Eel.Core {
  // The user's adjustments to one wire; a null value means the setting is not overridden.
  public sealed class WireStyle {
    public Color? Colour { get; set; }

    public float? CornerRadius { get; set; }

    // Where the wire leaves the source and enters the target, or null to leave that end as it is.
    public PointF? SourceAnchor { get; set; }

    public PointF? TargetAnchor { get; set; }

    // Where along the cable the label sits.
    public float? LabelAt { get; set; }

    public bool Direct { get; set; }

    public bool Locked { get; set; }

    // Points the cable bends through, in order.
    public List<PointF> Waypoints { get; } = new List<PointF>();

    /// <summary>
    /// SourceAnchor and TargetAnchor are not checked here, so a style that only moves an end still
    /// counts as default.
    /// </summary>
    public bool IsDefault {
      get => !Colour.HasValue && !CornerRadius.HasValue && Waypoints.Count == 0 && !Locked && !LabelAt.HasValue && !Direct;
    }

    /// <summary>
    /// Waypoints is get-only, so the copy fills its own list; the two styles never share one.
    /// </summary>
    public WireStyle Clone() {
      var copy = new WireStyle {
        Colour = Colour, CornerRadius = CornerRadius, Locked = Locked, LabelAt = LabelAt, Direct = Direct, SourceAnchor = SourceAnchor, TargetAnchor = TargetAnchor
      };
      copy.Waypoints.AddRange(Waypoints);
      return copy;
    }

    /// <summary>
    /// Anchors, label position and Direct are left out of this text.
    /// </summary>
    public override string ToString() {
      var parts = new List<string>();
      if (Colour.HasValue) parts.Add("#" + Colour.Value.ToArgb().ToString("X8"));
      if (CornerRadius.HasValue) parts.Add("r" + CornerRadius.Value);
      if (Waypoints.Count > 0) parts.Add(Waypoints.Count + "pts");
      if (Locked) parts.Add("locked");
      return parts.Count > 0 ? string.Join(" ", parts) : "(default)";
    }
  }
}
