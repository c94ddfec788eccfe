using System;
using System.Collections.Generic;
using System.Linq;
using Eel.Core;
using Grasshopper;
using Grasshopper.Kernel;

namespace Eel.Gh
{
	/// <summary>
	/// Gives each open Grasshopper document its own wire store.
	///
	/// Grasshopper plug-ins are loaded once for the whole Rhino process, so a single
	/// shared store would bleed one document's styling into every other. The store is
	/// instead owned by the document, keyed off <see cref="GH_Document.DocumentID"/>, and
	/// persisted in the document's own value table so it saves and reloads with the
	/// .gh file.
	/// </summary>
	public static class DocumentBinder
	{
		/// <summary>
		/// The key under which the serialised store lives in each document's value table; renaming
		/// it orphans styling in saved files.
		/// </summary>
		private const string SettingsKey = "Eel.Wires";

		/// <summary>
		/// Holds the document weakly so that the static dictionary does not keep a closed document
		/// alive.
		/// </summary>
		private sealed class Binding
		{
			public readonly WireStore Store;
			public readonly WeakReference Document;

			public Binding(WireStore store, GH_Document document)
			{
				Store = store;
				Document = new WeakReference(document);
			}

			public GH_Document Target
			{
				get { return Document.Target as GH_Document; }
			}
		}

		private static readonly Dictionary<Guid, Binding> Bindings =
			new Dictionary<Guid, Binding>();

		/// <summary>
		/// Hooks <see cref="GH_DocumentServer.DocumentRemoved"/> once, so that a closed
		/// document's binding is dropped.
		/// </summary>
		public static void Attach()
		{
			// The flag is set before the server check, so if the document server is null here the
			// removal hook is never added.
			if (_attached)
			{
				return;
			}

			_attached = true;
			var server = Instances.DocumentServer;
			if (server == null)
			{
				return;
			}

			server.DocumentRemoved += delegate(GH_DocumentServer s, GH_Document doc)
			{
				if (doc != null)
				{
					// Removing an id that is not present is harmless.
					Bindings.Remove(doc.DocumentID);
				}
			};
		}

		private static bool _attached;

		/// <summary>
		/// The store for a document, creating and loading it on first use. Hooks the
		/// store's <c>Changed</c> event so that any edit is written back through the
		/// document's value table, which goes into the saved .gh.
		/// </summary>
		public static WireStore For(GH_Document doc)
		{
			if (doc == null)
			{
				return null;
			}

			Binding existing;
			// Only the first call per document loads, watches and hooks Changed; later calls
			// return the same store.
			if (Bindings.TryGetValue(doc.DocumentID, out existing))
			{
				return existing.Store;
			}

			var store = Load(doc);
			Bindings[doc.DocumentID] = new Binding(store, doc);
			PasteWatcher.Watch(doc);
			Legend.WireTypeReader.Watch(doc);

			Guid id = doc.DocumentID;
			// Captures the id rather than the document, so the handler does not hold the document
			// strongly.
			store.Changed += delegate { Save(id); };
			return store;
		}

		public static IEnumerable<WireStore> AllStores()
		{
			// Copied to a list because Save may remove entries while this is being enumerated.
			foreach (var binding in Bindings.Values.ToList())
			{
				// Skips bindings whose document has been collected but never removed.
				if (binding.Target != null)
				{
					yield return binding.Store;
				}
			}
		}

		private static WireStore Load(GH_Document doc)
		{
			string raw;
			try
			{
				// A missing table, missing key or failed read all yield an empty string, which
				// Parse turns into the starting store.
				raw = doc.ValueTable == null
					? string.Empty
					: (doc.ValueTable.GetValue(SettingsKey, string.Empty) ?? string.Empty);
			}
			catch
			{
				raw = string.Empty;
			}

			var store = WireStore.Parse(raw);
			// Drops records for parameters no longer in the document, so stale
			// entries are not written back on every edit.
			store.Prune(LiveParamIds(doc));
			return store;
		}

		private static void Save(Guid documentId)
		{
			Binding binding;
			if (!Bindings.TryGetValue(documentId, out binding))
			{
				return;
			}

			var doc = binding.Target;
			if (doc == null || doc.ValueTable == null)
			{
				// The document is gone, so the binding is dropped instead of writing.
				Bindings.Remove(documentId);
				return;
			}

			try
			{
				doc.ValueTable.SetValue(SettingsKey, binding.Store.Serialise());
			}
			catch
			{
				// A failed write-back just means the styling is lost on reload.
			}

			// A Legend lists the colours in use, so its rows are built again on the next paint.
			foreach (var legend in doc.Objects.OfType<Legend.LegendComponent>())
			{
				legend.Attributes.ExpireLayout();
			}
		}

		private static HashSet<Guid> LiveParamIds(GH_Document doc)
		{
			var ids = new HashSet<Guid>();
			if (doc == null)
			{
				return ids;
			}

			foreach (var o in doc.Objects)
			{
				// A component's own id is not added, only its input and output parameter ids;
				// free-standing parameters are added directly.
				var component = o as IGH_Component;
				if (component != null)
				{
					foreach (var p in component.Params.Input)
					{
						ids.Add(p.InstanceGuid);
					}
					foreach (var p in component.Params.Output)
					{
						ids.Add(p.InstanceGuid);
					}
					continue;
				}

				var param = o as IGH_Param;
				if (param != null)
				{
					ids.Add(param.InstanceGuid);
				}
			}

			return ids;
		}
	}
}
