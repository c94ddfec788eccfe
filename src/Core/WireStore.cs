/*
 * Keeps a table of wire styles keyed by source and target ids, and reads and writes it as
 * header-led text with one line per styled wire. Set, Remove, Clear, Prune, Restore and the remap
 * methods all change the one dictionary and raise Changed once per call that alters it. Restore
 * always raises it, even when the table was already empty. Parse builds a separate store, so bad
 * text never touches a live one. Serialise and Parse share the field layout described above
 * Serialise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Eel.Core
{
    /// <summary>
    /// Per-document wire styling, keyed by the source and target of each wire. The store is
    /// serialised wholesale as one versioned text item.
    /// </summary>
    public sealed class WireStore
    {
        /// <summary>
        /// Holds only non-default styles: Set, RemapFrom and Parse all skip default ones, so Count
        /// is the number of wires with real styling.
        /// </summary>
        private readonly Dictionary<WireKey, WireStyle> _entries = new Dictionary<WireKey, WireStyle>();
        /// <summary>
        /// Parse rejects the whole text, and returns an empty store, unless its first non-empty
        /// line trims to exactly this.
        /// </summary>
        private const string Header = "eel/1";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public event Action Changed;

        public int Count { get { return _entries.Count; } }

        public IEnumerable<KeyValuePair<WireKey, WireStyle>> Entries { get { return _entries; } }

        public bool TryGet(WireKey key, out WireStyle style) { return _entries.TryGetValue(key, out style); }

        public WireStyle Get(WireKey key)
        {
            WireStyle style;
            return _entries.TryGetValue(key, out style) ? style : null;
        }

        /// <summary>
        /// Passing null or a default style removes the key, and Changed then fires only if a key
        /// was actually removed.
        /// </summary>
        public void Set(WireKey key, WireStyle style)
        {
            if (style == null || style.IsDefault)
            {
                Remove(key);
                return;
            }
            _entries[key] = style;
            if (Changed != null) Changed();
        }

        public bool Remove(WireKey key)
        {
            if (!_entries.Remove(key)) return false;
            if (Changed != null) Changed();
            return true;
        }

        public void Clear()
        {
            if (_entries.Count == 0) return;
            _entries.Clear();
            if (Changed != null) Changed();
        }

        /// <summary>
        /// Parsing finishes before the table is cleared. Null, blank or wrongly headed text
        /// therefore clears every entry, because Parse returns an empty store for them.
        /// </summary>
        public void Restore(string serialised)
        {
            WireStore other = Parse(serialised);
            _entries.Clear();
            foreach (KeyValuePair<WireKey, WireStyle> kv in other._entries)
                _entries[kv.Key] = kv.Value;
            if (Changed != null) Changed();
        }

        /// <summary>
        /// Removes styling whose pair no longer exists in the document.
        /// </summary>
        public int Prune(ICollection<Guid> liveIds)
        {
            // An entry is dead when either endpoint is missing. For example, with only A live,
            // both A→B and B→A are removed.
            if (liveIds == null) return 0;
            List<WireKey> dead = _entries.Keys
                .Where(k => !liveIds.Contains(k.Source) || !liveIds.Contains(k.Target))
                .ToList();
            foreach (WireKey key in dead)
                _entries.Remove(key);
            // Changed fires once for the whole batch, not once per removed key.
            if (dead.Count > 0 && Changed != null) Changed();
            return dead.Count;
        }

        public int Remap(IDictionary<Guid, Guid> map)
        {
            // Takes a snapshot, because RemapFrom writes into the same dictionary it would
            // otherwise be reading.
            return RemapFrom(_entries.ToList(), map);
        }

        /// <summary>
        /// Carries styling across to remapped objects: each entry's endpoints are re-read
        /// through the map, and dropped when either is not in it.
        /// </summary>
        public int RemapFrom(IEnumerable<KeyValuePair<WireKey, WireStyle>> source, IDictionary<Guid, Guid> map)
        {
            if (source == null || map == null || map.Count == 0) return 0;

            // Results are collected first and written afterwards. Entries under the old ids are
            // left in place, and a produced key overwrites whatever is already stored under it.
            List<KeyValuePair<WireKey, WireStyle>> produced = new List<KeyValuePair<WireKey, WireStyle>>();
            foreach (KeyValuePair<WireKey, WireStyle> kv in source)
            {
                if (kv.Value == null || kv.Value.IsDefault) continue;
                Guid s, t;
                if (!map.TryGetValue(kv.Key.Source, out s)) continue;
                if (!map.TryGetValue(kv.Key.Target, out t)) continue;
                // Each carried style is a clone, so later edits to the old and new entries do not
                // affect each other.
                produced.Add(new KeyValuePair<WireKey, WireStyle>(new WireKey(s, t), kv.Value.Clone()));
            }
            foreach (KeyValuePair<WireKey, WireStyle> kv in produced)
                _entries[kv.Key] = kv.Value;
            if (produced.Count > 0 && Changed != null) Changed();
            return produced.Count;
        }

        // ---- Serialisation --------------------------------------------------------------
        //
        // A small text form, one entry per line, fields joined by "|".
        //
        // Line format: <source>|<target>|<argb, 8 hex or ->|<radiusOrDash>|<waypointsOrDash>
        //   |<L or ->|<labelAtOrDash>|<anchorsOrDash>|<D or ->
        //   waypoints: space separated, each "x,y" with invariant-culture floats
        //
        // The leading header is versioned.

        public string Serialise()
        {
            // Guids are written in "N" form, 32 hex digits with no separators or braces. Floats
            // use "R", so Parse reads back the same value.
            StringBuilder sb = new StringBuilder(Header);
            foreach (KeyValuePair<WireKey, WireStyle> kv in _entries)
            {
                WireStyle s = kv.Value;
                if (s == null || s.IsDefault) continue;
                sb.Append('\n')
                  .Append(kv.Key.Source.ToString("N")).Append('|')
                  .Append(kv.Key.Target.ToString("N")).Append('|')
                  .Append(s.Colour.HasValue ? s.Colour.Value.ToArgb().ToString("X8", Inv) : "-").Append('|')
                  .Append(s.CornerRadius.HasValue ? s.CornerRadius.Value.ToString("R", Inv) : "-").Append('|')
                  .Append(s.Waypoints.Count == 0
                      ? "-"
                      : string.Join(" ", s.Waypoints.Select(p => p.X.ToString("R", Inv) + "," + p.Y.ToString("R", Inv)))).Append('|')
                  .Append(s.Locked ? "L" : "-").Append('|')
                  .Append(s.LabelAt.HasValue ? s.LabelAt.Value.ToString("R", Inv) : "-").Append('|')
                  .Append(s.Waypoints.Count > 0 && s.SourceAnchor.HasValue && s.TargetAnchor.HasValue
                      ? Point(s.SourceAnchor.Value) + " " + Point(s.TargetAnchor.Value) : "-").Append('|')
                  .Append(s.Direct ? "D" : "-");
            }
            return sb.ToString();
        }

        private static string Point(PointF p) { return p.X.ToString("R", Inv) + "," + p.Y.ToString("R", Inv); }

        /// <summary>
        /// Accepts exactly one comma. "1.5,2" gives (1.5, 2), while "1,2,3" or "1" fails and leaves
        /// point empty.
        /// </summary>
        private static bool TryPoint(string text, out PointF point)
        {
            point = PointF.Empty;
            string[] f = text.Split(',');
            if (f.Length != 2) return false;
            float x, y;
            if (!float.TryParse(f[0], NumberStyles.Float, Inv, out x)) return false;
            if (!float.TryParse(f[1], NumberStyles.Float, Inv, out y)) return false;
            point = new PointF(x, y);
            return true;
        }

        public static WireStore Parse(string text)
        {
            WireStore store = new WireStore();
            if (string.IsNullOrWhiteSpace(text)) return store;

            // Splitting on both CR and LF and dropping empties means CRLF text parses the same as
            // LF text.
            string[] lines = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0 || lines[0].Trim() != Header) return store;

            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split('|');
                // Lines of five to nine fields are accepted; absent trailing fields keep
                // their defaults.
                if (f.Length < 5 || f.Length > 9) continue;

                WireKey key;
                // A line with a bad key is skipped; the lines after it are still read.
                if (!WireKey.TryParse(f[0], f[1], out key)) continue;

                WireStyle style = new WireStyle();

                int argb;
                // HexNumber reads all eight digits into an int, so an alpha of 0x80 or more gives
                // a negative value, which is what ToArgb produced on the way out.
                if (f[2] != "-" && int.TryParse(f[2], NumberStyles.HexNumber, Inv, out argb))
                    style.Colour = Color.FromArgb(argb);

                float radius;
                if (f[3] != "-" && float.TryParse(f[3], NumberStyles.Float, Inv, out radius))
                    style.CornerRadius = radius;

                if (f[4] != "-")
                {
                    // Each token is checked on its own, so one malformed pair drops only that
                    // waypoint.
                    foreach (string token in f[4].Split(' '))
                    {
                        string[] xy = token.Split(',');
                        float x, y;
                        if (xy.Length == 2
                            && float.TryParse(xy[0], NumberStyles.Float, Inv, out x)
                            && float.TryParse(xy[1], NumberStyles.Float, Inv, out y))
                        {
                            style.Waypoints.Add(new PointF(x, y));
                        }
                    }
                }

                if (f.Length >= 6) style.Locked = f[5] == "L";
                float at;
                // The value is clamped to 0..1. For example, 1.5 becomes 1 and -0.2 becomes 0.
                if (f.Length >= 7 && f[6] != "-" && f[6].IndexOf(',') < 0
                    && float.TryParse(f[6], NumberStyles.Float, Inv, out at))
                    style.LabelAt = Math.Max(0f, Math.Min(1f, at));
                if (f.Length >= 8 && f[7] != "-")
                {
                    string[] ab = f[7].Split(' ');
                    PointF sa, ta;
                    // Both anchors must parse, or neither is set.
                    if (ab.Length == 2 && TryPoint(ab[0], out sa) && TryPoint(ab[1], out ta))
                    {
                        style.SourceAnchor = sa;
                        style.TargetAnchor = ta;
                    }
                }
                if (f.Length >= 9) style.Direct = f[8] == "D";
                // A line whose fields all came out as defaults adds nothing. If a key appears on
                // several lines, the last one wins.
                if (!style.IsDefault) store._entries[key] = style;
            }
            return store;
        }
    }
}
