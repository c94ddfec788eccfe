/*
 * Identifies a wire by its ordered pair of source and target GUIDs. It provides value equality and
 * a text form of both GUIDs in the 32-digit format without hyphens, joined by a vertical bar.
 */
using System;

namespace Eel.Core
{
    public readonly struct WireKey : IEquatable<WireKey>
    {
        public readonly Guid Source;
        public readonly Guid Target;

        public WireKey(Guid source, Guid target)
        {
            Source = source;
            Target = target;
        }

        public bool IsEmpty => Source == Guid.Empty && Target == Guid.Empty;

        public bool Equals(WireKey other)
        {
            return Source == other.Source && Target == other.Target;
        }

        public override bool Equals(object obj)
        {
            return obj is WireKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying the source hash by 397 before the XOR usually gives a reversed pair a
            // different hash, in line with equality, which treats (a,b) and (b,a) as distinct.
            unchecked { return Source.GetHashCode() * 397 ^ Target.GetHashCode(); }
        }

        public static bool operator ==(WireKey a, WireKey b) => a.Equals(b);
        public static bool operator !=(WireKey a, WireKey b) => !a.Equals(b);

        public override string ToString()
        {
            return Source.ToString("N") + "|" + Target.ToString("N");
        }

        /// <summary>
        /// Each half must be in that same no-hyphen format; on failure the key stays default.
        /// </summary>
        public static bool TryParse(string source, string target, out WireKey key)
        {
            key = default;
            if (!Guid.TryParseExact(source, "N", out var s)) return false;
            if (!Guid.TryParseExact(target, "N", out var t)) return false;
            key = new WireKey(s, t);
            return true;
        }
    }
}
