/*
 * Builds a document with two sources wired into a gate, then runs the wire menu, the break and
 * label drags, the painter and copy-paste against it. Each test checks the results in the
 * document's WireStore and the number of undo steps taken. xUnit makes a new instance for each
 * test, so the document, keys and store start fresh every time. WireIsolation.Active and
 * WireEditor's Chosen set are static, however, so that state is shared across tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using Eel.Gh;
using Eel.Gh.Gate;
using Eel.Gh.Legend;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Xunit;

namespace Eel.Tests
{
    /// <summary>
    /// The wire jobs, tried behind the licence check: the menu, the drags, the undo steps, the
    /// painting, the store's life with its document and across a paste.
    /// </summary>
    public class WireTests
    {
        readonly GH_Document _document = Host.Document();
        readonly Param_GenericObject _numbers, _text;
        readonly GateComponent _gate;
        readonly WireKey _first, _second;
        readonly WireStore _store;

        /// <summary>
        /// The numbers source at (20,40) feeds gate input 0 and the text source at (20,200) feeds
        /// input 1. The document is solved once so its wires and data exist before any test runs.
        /// Each key is a source's InstanceGuid paired with the InstanceGuid of the input it feeds.
        /// </summary>
        public WireTests()
        {
            _numbers = Host.Source(_document, 20, 40, Host.Numbers(1, 2));
            _text = Host.Source(_document, 20, 200, new Grasshopper.Kernel.Types.GH_String("x"));
            _gate = Host.Add(_document, new GateComponent(), 300, 100);
            _gate.Params.Input[0].AddSource(_numbers);
            _gate.Params.Input[1].AddSource(_text);
            _document.NewSolution(true);
            _first = new WireKey(_numbers.InstanceGuid, _gate.Params.Input[0].InstanceGuid);
            _second = new WireKey(_text.InstanceGuid, _gate.Params.Input[1].InstanceGuid);
            _store = DocumentBinder.For(_document);
        }

        /// <summary>
        /// Opens the wire menu with no handle. Host.OpenedMenu returns the drop-down that
        /// WireMenu.Show put up, so its items can be clicked or inspected, and the caller must
        /// close it.
        /// </summary>
        ToolStripDropDown Menu(params WireKey[] keys) => Menu(null, keys);

        ToolStripDropDown Menu(WireHandle? handle, params WireKey[] keys)
        {
            WireMenu.Show(Host.Editor.Canvas, _document, _store, keys, handle, Point.Empty);
            return Host.OpenedMenu();
        }

        /// <summary>Clicks a wire menu item and checks that it made exactly one undo step.</summary>
        void Choose(string item, params WireKey[] keys) => Choose(item, null, keys);

        /// <summary>
        /// The menu is closed before the undo count is compared.
        /// </summary>
        void Choose(string item, WireHandle? handle, params WireKey[] keys)
        {
            int before = _document.UndoServer.UndoCount;
            var menu = Menu(handle, keys);
            Host.Click(menu, item);
            menu.Close();
            Assert.Equal(before + 1, _document.UndoServer.UndoCount);
        }

        [Fact]
        public void WireMenuEditsOneWireAsOneUndoStep()
        {
            // Each Choose also asserts one new undo step, so this runs four separate undoable
            // edits on the same wire.
            Choose("Teal", _first);
            Assert.Equal(Color.FromArgb(0, 150, 136).ToArgb(), _store.Get(_first).Colour.Value.ToArgb());
            Choose("Straighten", _first);
            Assert.True(_store.Get(_first).Direct);
            Choose("Large", _first);
            Assert.Equal(16f, _store.Get(_first).CornerRadius);
            // This entry sets the colour back to null rather than to a fixed colour; Undo restores
            // the previous colour and Redo clears it again.
            Choose("Grasshopper default", _first);
            Assert.Null(_store.Get(_first).Colour);

            _document.UndoServer.Undo();
            Assert.NotNull(_store.Get(_first).Colour);
            _document.UndoServer.Redo();
            Assert.Null(_store.Get(_first).Colour);

            // Reset wire removes the whole entry, so Get returns null rather than an empty style.
            Choose("Reset wire", _first);
            Assert.Null(_store.Get(_first));
        }

        [Fact]
        public void WireMenuLocksSeveralWiresAndLockedWiresRefuseEdits()
        {
            // One Lock click with two keys locks both wires in a single undo step.
            Choose("Lock", _first, _second);
            Assert.True(_store.Get(_first).Locked && _store.Get(_second).Locked);

            var menu = Menu(_first, _second);
            // The first item heads the menu with the wire count and locked state, and colour items
            // are disabled while the wires are locked. After Unlock, _first has no other settings
            // left, so its entry disappears.
            Assert.Equal("2 wires (locked)", menu.Items[0].Text);
            Assert.False(Host.Find(menu.Items, "Teal").Enabled);
            Host.Click(menu, "Unlock");
            menu.Close();
            Assert.Null(_store.Get(_first));
        }

        /// <summary>Gives the first wire these breaks.</summary>
        void Breaks(params PointF[] points)
        {
            var style = new WireStyle();
            style.Waypoints.AddRange(points);
            _store.Set(_first, style);
        }

        [Fact]
        public void RemoveThisBreakTakesTheBreakUnderTheHandle()
        {
            // Breaks at (150,40) and (150,110). A Move handle with index 1 names the second break,
            // so removing it leaves only the first.
            Breaks(new PointF(150, 40), new PointF(150, 110));

            Choose("Remove this break", new WireHandle(WireHandleKind.Move, new PointF(150, 110), 1), _first);
            Assert.Equal(new[] { new PointF(150, 40) }, _store.Get(_first).Waypoints);

            // Over an Insert handle there is no break to take, so the menu offers no "Remove this
            // break" and Host.Find returns null.
            var insert = Menu(new WireHandle(WireHandleKind.Insert, new PointF(100, 40), 0), _first);
            Assert.Null(Host.Find(insert.Items, "Remove this break"));
            insert.Close();

            Choose("Remove all breaks", _first);
            Assert.Null(_store.Get(_first));
        }

        /// <summary>The route the painter draws for the first wire.</summary>
        List<PointF> Route() => WireGraph.Runs(_document, _store, null, WirePainter.Field(_document)).First(r => r.Key == _first).Route;

        [Fact]
        public void RemovingBreaksRoutesTheWireAgainOnTheNextPaint()
        {
            // Both breaks sit at y=10, above the wire's straight path. Once they are removed, the
            // next call to Runs no longer passes through (150,10), which shows that the route is
            // rebuilt from the store on each paint.
            Breaks(new PointF(150, 10), new PointF(250, 10));
            Assert.Contains(new PointF(150, 10), Route());

            Choose("Remove all breaks", _first);
            Assert.DoesNotContain(new PointF(150, 10), Route());
        }

        [Fact]
        public void ControlClickRemovesOnlyTheBreakUnderAHollowDot()
        {
            Breaks(new PointF(150, 40), new PointF(150, 110));
            // RemoveBreak is a non-public static method reached by reflection, taking the canvas,
            // document, store, key and handle. With an Insert handle it keeps both breaks and adds
            // no undo step; with the Move handle at index 1 it removes (150,110) in one step.
            var handles = WireHandles.Build(Route(), _store.Get(_first).Waypoints);
            var remove = typeof(WireEditor).GetMethod("RemoveBreak", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int undo = _document.UndoServer.UndoCount;

            remove.Invoke(null, new object[] { Host.Editor.Canvas, _document, _store, _first, handles.First(h => h.Kind == WireHandleKind.Insert) });
            Assert.Equal(2, _store.Get(_first).Waypoints.Count);
            Assert.Equal(undo, _document.UndoServer.UndoCount);

            remove.Invoke(null, new object[] { Host.Editor.Canvas, _document, _store, _first, handles.Single(h => h.Kind == WireHandleKind.Move && h.Index == 1) });
            Assert.Equal(new[] { new PointF(150, 40) }, _store.Get(_first).Waypoints);
            Assert.Equal(undo + 1, _document.UndoServer.UndoCount);
        }

        [Fact]
        public void ResetAllKeepsLockedWires()
        {
            // _first is red and locked, _second is only blue; resetting all wires clears _second
            // and keeps the locked one.
            _store.Set(_first, new WireStyle { Colour = Color.Red, Locked = true });
            _store.Set(_second, new WireStyle { Colour = Color.Blue });
            Choose("Reset all wires in this document", _second);
            Assert.True(_store.Get(_first).Locked);
            Assert.Null(_store.Get(_second));
        }

        [Fact]
        public void IsolatingAColourDimsTheRestUntilShowAll()
        {
            // With two wires of different colours, "Isolate this colour" is disabled. With one
            // teal wire it is enabled, and choosing it turns on WireIsolation.Active without
            // adding an undo step.
            var teal = WirePalette.Swatches[4].Value;
            _store.Set(_first, new WireStyle { Colour = teal });
            _store.Set(_second, new WireStyle { Colour = Color.Red });
            var legend = Host.Add(_document, new LegendComponent(), 600, 300);

            var mixed = Menu(_first, _second);
            Assert.False(Host.Find(mixed.Items, "Isolate this colour").Enabled);
            mixed.Close();
            int undo = _document.UndoServer.UndoCount;
            var menu = Menu(_first);
            Host.Click(menu, "Isolate this colour");
            menu.Close();
            Assert.Equal(undo, _document.UndoServer.UndoCount);
            Assert.True(WireIsolation.Active);

            // Only objects on wires of the isolated colour are lit, so the numbers source is lit
            // and the text source is not.
            var lit = WireIsolation.LitObjects(_document, _store);
            Assert.Contains(_numbers.InstanceGuid, lit);
            Assert.DoesNotContain(_text.InstanceGuid, lit);
            // A pixel 4 units inside each source's bounds must differ between the dimmed and the
            // lit source, and a pixel on the legend's lower edge must not be the colour shown.
            using (var picture = Host.Paint())
            {
                var veiled = picture.GetPixel((int)_text.Attributes.Bounds.X + 4, (int)_text.Attributes.Bounds.Y + 4);
                var clear = picture.GetPixel((int)_numbers.Attributes.Bounds.X + 4, (int)_numbers.Attributes.Bounds.Y + 4);
                var chrome = picture.GetPixel((int)legend.Attributes.Bounds.X + 30, (int)legend.Attributes.Bounds.Bottom - 6);
                Assert.NotEqual(veiled.ToArgb(), clear.ToArgb());
                Assert.NotEqual(Color.FromArgb(212, 208, 200).ToArgb(), chrome.ToArgb());
            }

            // "Show all" turns isolation off again, which matters because Active is static and
            // would otherwise carry into other tests.
            var again = Menu(_first);
            Host.Click(again, "Show all (Esc)");
            again.Close();
            Assert.False(WireIsolation.Active);
        }

        [Fact]
        public void PainterDrawsTheRunInItsColourWithLabelAndHandles()
        {
            // The red wire gets the legend meaning "hot", and _first is added to WireEditor's
            // static Chosen set so the painter also draws its handles.
            _store.Set(_first, new WireStyle { Colour = Color.Red });
            var legend = Host.Add(_document, new LegendComponent { ShowLabels = true }, 600, 300);
            legend.SetMeaning(Color.Red, "hot");
            Host.Field<HashSet<WireKey>>(null, "Chosen", typeof(WireEditor)).Add(_first);

            var run = WireGraph.Runs(_document, _store, null, WirePainter.Field(_document)).First(r => r.Key == _first);
            Assert.Equal("hot", WireLabels.TextFor(legend, run));
            using (var picture = Host.Paint())
            {
                // Along the run's first leg, clear of its label and handles.
                PointF a = run.Route[0], b = run.Route[1];
                // Samples 20% of the way along the first leg; for a leg from (0,0) to (100,0) that
                // is (20,0). The pixel must be strongly red.
                var onWire = picture.GetPixel((int)(a.X + (b.X - a.X) * 0.2f), (int)(a.Y + (b.Y - a.Y) * 0.2f));
                Assert.True(onWire.R > 200 && onWire.G < 80, "wire pixel " + onWire);

                var label = WireLabels.BoxFor(run, "hot");
                // The label's paper is sampled 2 units inside its left edge at its vertical centre
                // and must be light.
                var paper = picture.GetPixel((int)label.Left + 2, (int)Host.Centre(label).Y);
                Assert.True(paper.R > 220 && paper.G > 180, "label pixel " + paper);

                // The first Insert handle on the route must be drawn dark.
                var insert = WireHandles.Build(run.Route, run.Breaks).First(h => h.Kind == WireHandleKind.Insert && h.Index == 0);
                var dot = picture.GetPixel((int)insert.Position.X, (int)insert.Position.Y);
                Assert.True(dot.R < 90 && dot.G < 90, "handle pixel " + dot);
            }
        }

        [Fact]
        public void RightClickOnAWireTakesTheClickAndOpensOnlyTheWireMenu()
        {
            var canvas = Host.Editor.Canvas;
            bool shown = false;
            // A right press at (100,40) starts the interaction. The callback records whether the
            // canvas has already dropped the interaction when the menu is shown.
            canvas.ActiveInteraction = new WireMenuInteraction(canvas, Host.Mouse(new PointF(100, 40), MouseButtons.Right), () => shown = canvas.ActiveInteraction == null);
            // A 4-unit move is reported as Handled and shows no menu; the menu opens only on mouse
            // up, after the interaction has been cleared.
            Assert.Equal(Grasshopper.GUI.Canvas.GH_ObjectResponse.Handled, canvas.ActiveInteraction.RespondToMouseMove(canvas, Host.Mouse(new PointF(104, 44))));
            Assert.False(shown);
            canvas.ActiveInteraction.RespondToMouseUp(canvas, Host.Mouse(new PointF(104, 44), MouseButtons.Right));
            Assert.True(shown);
        }

        [Fact]
        public void DraggingABreakIsOneUndoStepAndEscapePutsItBack()
        {
            var style = new WireStyle();
            style.Waypoints.Add(new PointF(150, 40));
            _store.Set(_first, style);
            // The clone is the state the drag restores on Escape and records for undo.
            var before = _store.Get(_first).Clone();
            int undo = _document.UndoServer.UndoCount;

            // Pressing at (150,40), moving through (180,70) and releasing at (200,90) leaves the
            // break at the release point and adds one undo step. Undoing that step puts the break
            // back at (150,40).
            var drag = new WireDragInteraction(Host.Editor.Canvas, Host.Mouse(new PointF(150, 40)), _document, _store, _first, 0, before);
            drag.RespondToMouseMove(Host.Editor.Canvas, Host.Mouse(new PointF(180, 70)));
            drag.RespondToMouseUp(Host.Editor.Canvas, Host.Mouse(new PointF(200, 90)));
            Assert.Equal(new PointF(200, 90), _store.Get(_first).Waypoints[0]);
            Assert.Equal(undo + 1, _document.UndoServer.UndoCount);
            _document.UndoServer.Undo();
            Assert.Equal(new PointF(150, 40), _store.Get(_first).Waypoints[0]);

            // After the undo the count is back to its starting value. An Escape after a move
            // restores the break and adds no step, so the count stays there.
            var escape = new WireDragInteraction(Host.Editor.Canvas, Host.Mouse(new PointF(150, 40)), _document, _store, _first, 0, before);
            escape.RespondToMouseMove(Host.Editor.Canvas, Host.Mouse(new PointF(10, 10)));
            escape.RespondToKeyDown(Host.Editor.Canvas, new KeyEventArgs(Keys.Escape));
            Assert.Equal(new PointF(150, 40), _store.Get(_first).Waypoints[0]);
            Assert.Equal(undo, _document.UndoServer.UndoCount);
        }

        [Fact]
        public void DraggingALabelMovesItAlongItsWire()
        {
            _store.Set(_first, new WireStyle { Colour = Color.Red });
            // Dragging along a route from (0,0) to (100,0) and releasing at (25,30) stores LabelAt
            // = 25/100 = 0.25. Only the release point's position along the wire counts, not its
            // 30-unit offset. Undo leaves the colour but clears LabelAt.
            var route = new List<PointF> { new PointF(0, 0), new PointF(100, 0) };
            var drag = new LabelDragInteraction(Host.Editor.Canvas, Host.Mouse(new PointF(50, 0)), _document, _store, _first, route);
            drag.RespondToMouseUp(Host.Editor.Canvas, Host.Mouse(new PointF(25, 30)));
            Assert.Equal(0.25f, _store.Get(_first).LabelAt.Value, 3);
            _document.UndoServer.Undo();
            Assert.Null(_store.Get(_first).LabelAt);
        }

        [Fact]
        public void StylesBelongToTheirDocumentAndArePrunedOnLoad()
        {
            _store.Set(_first, new WireStyle { Colour = Color.Red });
            // This key's source Guid matches no object in the document, so no wire exists for it.
            _store.Set(new WireKey(System.Guid.NewGuid(), _gate.Params.Input[1].InstanceGuid), new WireStyle { Colour = Color.Blue });
            // Another document gets its own store, which has no entry for _first.
            var other = Host.Document();
            Assert.Null(DocumentBinder.For(other).Get(_first));
            Assert.NotSame(_store, DocumentBinder.For(other));

            // After reopening, only the style whose wire exists is kept: Count is 1 and the red
            // colour survives.
            var kept = DocumentBinder.For(Host.Reopen(_document));
            Assert.Equal(1, kept.Count);
            Assert.Equal(Color.Red.ToArgb(), kept.Get(_first).Colour.Value.ToArgb());
        }

        [Fact]
        public void PasteCarriesWireStylesInOneUndoStepIntoAnyOpenDocument()
        {
            _store.Set(_first, new WireStyle { Colour = Color.Red });
            _numbers.Attributes.Selected = _gate.Attributes.Selected = true;
            var canvas = Host.Editor.Canvas;
            canvas.Copy();
            canvas.Paste();

            // The three original objects come first, so the pasted copies follow them. The pasted
            // source has a new InstanceGuid, and the red style is stored under the new key.
            var pasted = _document.Objects.Skip(3).ToList();
            var gate = pasted.OfType<GateComponent>().Single();
            var source = gate.Params.Input[0].Sources.Single();
            Assert.NotEqual(_numbers.InstanceGuid, source.InstanceGuid);
            var copy = new WireKey(source.InstanceGuid, gate.Params.Input[0].InstanceGuid);
            Assert.Equal(Color.Red.ToArgb(), _store.Get(copy).Colour.Value.ToArgb());
            // One undo removes the pasted wire's style.
            _document.UndoServer.Undo();
            Assert.Null(_store.Get(copy));
            Assert.Equal(5, _document.Objects.Count);

            var other = Host.Document();
            // Calling For makes sure the new document has a store before the paste. The gate
            // pasted there keeps the red style on its wire under that document's new key.
            DocumentBinder.For(other);
            canvas.Paste();
            var there = other.Objects.OfType<GateComponent>().Single();
            var key = new WireKey(there.Params.Input[0].Sources.Single().InstanceGuid, there.Params.Input[0].InstanceGuid);
            Assert.Equal(Color.Red.ToArgb(), DocumentBinder.For(other).Get(key).Colour.Value.ToArgb());
        }
    }
}
