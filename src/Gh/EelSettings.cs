using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Eel.Core;
using Eel.Gh.Licensing;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Eel.Gh
{
	/// <summary>
	/// The plug-in's single component, and the control surface for it.
	///
	/// It holds the straight/curved switch, the avoid setting and the default corner
	/// radius, and pushes them into the renderer. Its right-click menu offers the
	/// document-wide wire commands.
	///
	/// Per-wire colour and breaks are not configured here. They are edited directly
	/// on the wires and stored through <see cref="DocumentBinder"/>.
	/// </summary>
	public class EelSettings : GH_Component
	{
		private bool _straight = true;
		private bool _avoid = true;
		private float _cornerRadius = 8f;

		public EelSettings()
			: base(
				"Eel",
				"Eel",
				"Straight, colour-coded wires for the Grasshopper canvas.\n\n"
					+ "Click the switch to convert this document's wires between Grasshopper's curves "
					+ "and Eel's straight runs. Click a wire to reveal its handles: filled dots add a "
					+ "break, hollow dots move one, and holding Control turns them into delete targets. "
					+ "Right-click a wire for colour and corner options.",
				"Eel",
				"Wires")
		{
		}

		public bool Straight
		{
			get { return _straight; }
			set { _straight = value; }
		}

		public bool Avoid
		{
			get { return _avoid; }
			set { _avoid = value; }
		}

		public float CornerRadius
		{
			get { return _cornerRadius; }
			set { _cornerRadius = value; }
		}

		/// <summary>
		/// Pushes this instance's settings into the renderer and repaints the canvas.
		/// </summary>
		public void Apply()
		{
			// These renderer settings are shared, so the last instance to apply wins across every
			// document.
			WirePainter.Enabled = _straight;
			WirePainter.AvoidComponents = _avoid;
			WirePainter.DefaultCornerRadius = _cornerRadius;

			var canvas = Instances.ActiveCanvas as GH_Canvas;
			if (canvas != null)
			{
				canvas.Invalidate();
			}
		}

		public override void CreateAttributes()
		{
			m_attributes = new EelSettingsAttributes(this);
		}

		protected override void RegisterInputParams(GH_InputParamManager manager)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager manager)
		{
		}

		protected override void SolveInstance(IGH_DataAccess access)
		{
			// Nothing to solve; the settings are simply re-applied.
			Apply();
		}

		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);
			Apply();
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			GH_Document doc = OnPingDocument();
			// The store is fetched once when the menu opens; the item handlers use that same doc
			// and store.
			WireStore store = doc == null ? null : DocumentBinder.For(doc);

			var reset = Menu_AppendItem(menu, "Reset all wires", delegate
			{
				WireMenu.ResetAll(Instances.ActiveCanvas, doc, store);
			});
			// Reset is only offered when some wire carries styling; Count is read now, not when
			// clicked.
			reset.Enabled = store != null && store.Count > 0;
			reset.ToolTipText = store == null
				? "No document"
				: store.Count + " wire(s) currently carry styling";

			Menu_AppendSeparator(menu);

			var room = Menu_AppendItem(menu, "Make room for wires", delegate
			{
				MakeRoom(doc);
			});
			room.ToolTipText = "Moves components apart where a channel is too narrow for the wires in it";
			room.Enabled = doc != null;

			var freeze = Menu_AppendItem(menu, "Freeze every wire", delegate
			{
				Freeze(doc, true);
			});
			freeze.ToolTipText = "Keeps every wire exactly as it is drawn now, so nothing re-routes";
			freeze.Enabled = doc != null;

			var thaw = Menu_AppendItem(menu, "Unfreeze every wire", delegate
			{
				Freeze(doc, false);
			});
			thaw.ToolTipText = "Hands the wires back to the router";
			// Unfreeze is only offered when some wire carries styling.
			thaw.Enabled = store != null && store.Count > 0;

			Menu_AppendSeparator(menu);

			var copy = Menu_AppendItem(menu, "Copy wire spacing report", delegate
			{
				CopyReport(doc);
			});
			copy.ToolTipText = "Puts a summary of any wires still running together on the clipboard";

			Menu_AppendItem(menu, "Licence…", delegate
			{
				LicenceDialog.Open();
			}).ToolTipText = Licence.Summary;
		}

		/// <summary>
		/// Widens every channel the wires need more room in.
		///
		/// The router's laid wires and the object boxes give a plan of cuts; every object
		/// that lies past a cut is shifted right by the amount the plan gives for its left
		/// edge. Groups are left to follow their contents. The moved objects are recorded
		/// in one undo step.
		/// </summary>
		private static void MakeRoom(GH_Document document)
		{
			if (document == null)
			{
				return;
			}

			ObstacleField field = WirePainter.Field(document);
			if (field == null)
			{
				return;
			}

			WireStore store = DocumentBinder.For(document);
			// Lays the wires afresh so the plan reflects the current layout.
			field.Lay(document, store, WirePainter.AvoidComponents);

			var cuts = WireRoom.Plan(field.Laid, field.Boxes);
			if (cuts.Count == 0)
			{
				Instances.DocumentEditor?.SetStatusBarEvent(new GH_RuntimeMessage(
					"Every channel already has room for its wires",
					GH_RuntimeMessageLevel.Blank));
				return;
			}

			var moved = new List<IGH_DocumentObject>();
			var shifts = new List<float>();

			foreach (IGH_DocumentObject obj in document.Objects)
			{
				// Groups are skipped because they follow their contents; moving them too would
				// shift twice.
				if (obj == null || obj.Attributes == null || obj is Grasshopper.Kernel.Special.GH_Group)
				{
					continue;
				}

				// Each object's shift is decided from its left edge alone, taken as the field's
				// boxes have it: shrunk by 1 px, so a cut at a box's edge moves that object too.
				float shift = WireRoom.ShiftFor(cuts, obj.Attributes.Bounds.Left + 1f);
				if (shift <= 0f)
				{
					continue;
				}

				moved.Add(obj);
				shifts.Add(shift);
			}

			if (moved.Count == 0)
			{
				return;
			}

			// Recorded before any pivot changes so that undo restores the old positions.
			document.UndoUtil.RecordPivotEvent("Make room for wires", moved);

			for (int i = 0; i < moved.Count; i++)
			{
				var pivot = moved[i].Attributes.Pivot;
				moved[i].Attributes.Pivot = new PointF(pivot.X + shifts[i], pivot.Y);
				// Layout is expired and the cache dropped so the new positions are drawn rather
				// than the cached ones.
				moved[i].Attributes.ExpireLayout();
			}

			document.DestroyAttributeCache();

			var canvas = Instances.ActiveCanvas as GH_Canvas;
			if (canvas != null)
			{
				canvas.Invalidate();
			}

			Instances.DocumentEditor?.SetStatusBarEvent(new GH_RuntimeMessage(
				"Widened " + cuts.Count + " channel(s), moving " + moved.Count + " object(s)",
				GH_RuntimeMessageLevel.Blank));
		}

		/// <summary>
		/// Locks or unlocks every wire in the document.
		///
		/// Locking freezes the shape the wires have on screen right now: it keeps their laid
		/// bends and ends and sets a flag. Unlocking clears them and hands the wires back to
		/// the router. The whole change is one undo step.
		/// </summary>
		private static void Freeze(GH_Document document, bool on)
		{
			if (document == null)
			{
				return;
			}

			WireStore store = DocumentBinder.For(document);
			if (store == null)
			{
				return;
			}

			// Captured before the edit, so the whole operation can be taken back in one
			// undo rather than one per wire.
			string before = store.Serialise();

			ObstacleField field = WirePainter.Field(document);
			// Without a field the runs are taken with no laid route, so freezing keeps no bends.
			field?.Lay(document, store, WirePainter.AvoidComponents);

			int touched = 0;
			foreach (WireRun run in WireGraph.Runs(document, store, null, field))
			{
				// Edits a clone so the stored style is only replaced through Set, which raises
				// Changed and saves.
				WireStyle current = store.Get(run.Key)?.Clone() ?? new WireStyle();

				if (on)
				{
					// A direct run has no bends to keep.
					if (run.Route == null || run.Route.Count < 3)
					{
						continue;
					}

					current.Waypoints.Clear();
					// Keeps the interior points only; the first and last are the ends, anchored
					// separately.
					for (int i = 1; i < run.Route.Count - 1; i++)
					{
						current.Waypoints.Add(run.Route[i]);
					}

					// Alongside the bends, record where the wire's ends are.
					WireAnchors.Fix(current, run.SourceGrip, run.TargetGrip);

					current.Locked = true;
				}
				else
				{
					// Wires with nothing frozen are left out so they do not count as touched.
					if (current.Waypoints.Count == 0 && !current.Locked)
					{
						continue;
					}

					current.Waypoints.Clear();
					WireAnchors.Forget(current);
					current.Locked = false;
				}

				store.Set(run.Key, current);
				touched++;
			}

			// When nothing changed, no empty undo record is pushed.
			if (touched == 0)
			{
				return;
			}

			// One record holds the whole before and after, however many wires changed.
			document.UndoServer?.PushUndoRecord(
				on ? "Freeze Eel wires" : "Unfreeze Eel wires",
				new WireStoreUndoAction(before, store.Serialise()));

			var canvas = Instances.ActiveCanvas as GH_Canvas;
			if (canvas != null)
			{
				canvas.Invalidate();
			}
		}

		/// <summary>
		/// Puts a plain text account of any wires still running together on the
		/// clipboard, together with the router's counters, so the actual gaps can be
		/// read away from the canvas.
		/// </summary>
		private static void CopyReport(GH_Document document)
		{
			try
			{
				ObstacleField field = WirePainter.Field(document);
				if (field == null || document == null)
				{
					return;
				}

				WireStore store = DocumentBinder.For(document);
				field.Lay(document, store, WirePainter.AvoidComponents);

				var laid = field.Laid;
				var overlaps = WireSpacing.Audit(laid);

				var sb = new System.Text.StringBuilder();
				sb.AppendLine("Eel wire spacing report");
				sb.AppendLine("wires: " + laid.Count
					+ ", minimum gap: " + WireSpacing.MinGap
					+ ", straight: " + WirePainter.Enabled
					+ ", avoid: " + WirePainter.AvoidComponents);

				int totalBends = 0;
				foreach (var pts in laid)
				{
					// A route of n points has n - 2 bends; shorter routes count as zero.
					totalBends += Math.Max(0, pts.Count - 2);
				}
				sb.AppendLine("bends: " + totalBends + " over " + laid.Count + " wires");

				int fromLegs = 0;
				foreach (var o in overlaps)
				{
					if (o.EitherIsLeg)
					{
						fromLegs++;
					}
				}

				sb.AppendLine("still running together: " + overlaps.Count
					+ " (" + fromLegs + " involve a run into a grip)");
				sb.AppendLine("routed together: " + field.Reconsidered
					+ " torn up and rerouted, " + field.Unfinished + " past the time budget");
				sb.AppendLine("runs: " + WireSpacing.AlreadyClear + " already clear, "
					+ WireSpacing.Moved + " moved, "
					+ WireSpacing.BlockedByComponents + " stayed put with every lane blocked by"
					+ " a component, " + WireSpacing.NoRoomLeft + " stayed put with every lane"
					+ " already taken");
				sb.AppendLine();

				// At most 25 overlaps are listed; the rest are summed in one line.
				int cap = Math.Min(25, overlaps.Count);
				for (int i = 0; i < cap; i++)
				{
					var o = overlaps[i];
					sb.AppendLine(string.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"{0} at {1:0} : {2:0} apart for {3:0} units{4}",
						o.Vertical ? "vertical  " : "horizontal",
						o.At, o.Apart, o.Length,
						o.EitherIsLeg ? ", into a grip" : ""));
				}

				if (overlaps.Count > cap)
				{
					sb.AppendLine("... and " + (overlaps.Count - cap) + " more");
				}

				// Clipboard access needs an STA thread; any failure is swallowed by the catch
				// below.
				Clipboard.SetText(sb.ToString());
			}
			catch
			{
				// A failed copy should say nothing rather than throw out of a menu.
			}
		}

		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			writer.SetBoolean("EelStraight", _straight);
			writer.SetBoolean("EelAvoid", _avoid);
			writer.SetSingle("EelCornerRadius", _cornerRadius);
			return base.Write(writer);
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			// Each value keeps its current setting when the key is absent, so older files load
			// with defaults.
			bool straight = _straight;
			if (reader.TryGetBoolean("EelStraight", ref straight))
			{
				_straight = straight;
			}

			bool avoid = _avoid;
			if (reader.TryGetBoolean("EelAvoid", ref avoid))
			{
				_avoid = avoid;
			}

			float radius = _cornerRadius;
			if (reader.TryGetSingle("EelCornerRadius", ref radius))
			{
				// Clamped to the range 0 to 64; for example a stored 100 reads back as 64 and -5
				// as 0.
				_cornerRadius = Math.Max(0f, Math.Min(64f, radius));
			}

			return base.Read(reader);
		}

		protected override Bitmap Icon
		{
			get { return Icons.Mark; }
		}

		public override Guid ComponentGuid
		{
			// Saved files refer to the component by this id, so it must never change.
			get { return new Guid("b7d94e11-3c68-4a52-9f07-6e2a5d18c430"); }
		}

		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.primary; }
		}
	}
}
