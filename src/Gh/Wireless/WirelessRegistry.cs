/*
 * Records, for each document ID, the senders added to it, and answers three lookups: sorted
 * channel names, the sender for a name, and the receivers tuned to a name. Names are matched
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Eel.Gh.Wireless
{
    // Tracks what is on the canvas. Receivers look channels up here while solving.
    internal static class WirelessRegistry
    {
        static readonly Dictionary<Guid, HashSet<EelSender>> Senders =
            new Dictionary<Guid, HashSet<EelSender>>();

        public static void Add(GH_Document document, EelSender sender)
        {
            if (document == null || sender == null)
            {
                return;
            }

            if (!Senders.TryGetValue(document.DocumentID, out var set))
            {
                Senders[document.DocumentID] = set = new HashSet<EelSender>();
            }

            set.Add(sender);
        }

        public static void Remove(GH_Document document, EelSender sender)
        {
            if (document == null || sender == null)
            {
                return;
            }

            if (Senders.TryGetValue(document.DocumentID, out var set))
            {
                set.Remove(sender);
            }
        }

        public static List<string> Channels(GH_Document document)
        {
            // Blank names are dropped and case-only variants merge, so senders "Pts", "pts" and
            // "A" give "A" and one of the two spellings, picked by set order.
            return Live(document)
                .Select(s => s.Channel)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public static EelSender Find(GH_Document document, string channel)
        {
            if (string.IsNullOrWhiteSpace(channel))
            {
                return null;
            }

            // The set has no fixed order, so when several senders share one name, which one is
            // returned is not fixed.
            return Live(document).FirstOrDefault(s => string.Equals(s.Channel, channel, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<EelReceiver> ReceiversOn(GH_Document document, string channel)
        {
            if (document == null || string.IsNullOrWhiteSpace(channel))
            {
                yield break;
            }

            // The registry holds only senders, so each enumeration walks all of the document's
            // objects.
            foreach (var obj in document.Objects)
            {
                if (obj is EelReceiver receiver && string.Equals(receiver.Channel, channel, StringComparison.OrdinalIgnoreCase))
                {
                    yield return receiver;
                }
            }
        }

        // Senders are dropped as they leave their document, but sweep anyway.
        static IEnumerable<EelSender> Live(GH_Document document)
        {
            if (document == null || !Senders.TryGetValue(document.DocumentID, out var set))
            {
                return Enumerable.Empty<EelSender>();
            }

            // Stale senders, those whose OnPingDocument is null, are listed before removal, since
            // a HashSet cannot change while it is being enumerated.
            foreach (var stale in set.Where(s => s?.OnPingDocument() == null).ToList())
            {
                set.Remove(stale);
            }

            // Returns a copy, so callers may keep enumerating while later calls add to or sweep
            // the set.
            return set.ToList();
        }
    }
}
