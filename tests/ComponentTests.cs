/*
 * Drives Eel's Grasshopper components through a document built by Host: each test adds components
 * at canvas coordinates, wires sources, runs a solution, then presses hit boxes, clicks
 * context-menu items by their text or calls public methods, and asserts on outputs, runtime
 * messages and stored wire styles. Hit boxes are read from private fields of the attributes by
 * name through Host.Field, so renaming those fields breaks these tests. Many tests end with an
 * undo through the document's UndoServer, or a write and read back through Reopened, to check that
 * a change is one undo step and survives saving. Flattened trees are compared as strings of
 * "{path}value" items separated by spaces.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Eel.Core;
using Eel.Gh;
using Eel.Gh.Gate;
using Eel.Gh.Legend;
using Eel.Gh.Sticky;
using Eel.Gh.Wireless;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;

namespace Eel.Tests
{
    /// <summary>The components' jobs: the Eel component, Gate, Legend, Sticky, Send and Receive.</summary>
    public class ComponentTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so every test starts from its own
        /// document.
        /// </summary>
        readonly GH_Document _document = Host.Document();

        /// <summary>The object written and read back into a new document, as a save and reopen does.</summary>
        static T Reopened<T>(GH_Document document, T obj) where T : class, IGH_DocumentObject
            => (T)Host.Reopen(document).FindObject(obj.InstanceGuid);

        [Fact]
        public void EelSwitchFlipsStraightAndUndoTakesItBack()
        {
            var eel = Host.Add(_document, new EelSettings(), 40, 40);
            _document.NewSolution(true);
            // The switch box is read only after a solution has run, and the press lands on its
            // centre.
            var box = Host.Field<RectangleF>(eel.Attributes, "_switch");

            // Handled shows the press was consumed; it turns Straight from true to false and
            // switches the painter off with it.
            Assert.Equal(GH_ObjectResponse.Handled, eel.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(Host.Centre(box))));
            Assert.False(eel.Straight);
            Assert.False(WirePainter.Enabled);
            // One undo must restore both the component's flag and the painter's Enabled flag.
            _document.UndoServer.Undo();
            Assert.True(eel.Straight);
            Assert.True(WirePainter.Enabled);
        }

        [Fact]
        public void EelMenuResetsFreezesAndReports()
        {
            var eel = Host.Add(_document, new EelSettings(), 40, 40);
            var source = Host.Source(_document, 40, 300, Host.Numbers(1));
            var gate = Host.Add(_document, new GateComponent(), 300, 100);
            gate.Params.Input[0].AddSource(source);
            _document.NewSolution(true);
            // A wire is keyed by the guids of its two ends: the source object and the gate's first
            // input.
            var key = new WireKey(source.InstanceGuid, gate.Params.Input[0].InstanceGuid);
            var store = DocumentBinder.For(_document);

            var menu = new ContextMenuStrip();
            eel.AppendAdditionalMenuItems(menu);
            // Freezing stores, for the one wire in the document, a locked style with waypoints and
            // a source anchor.
            Host.Click(menu, "Freeze every wire");
            var frozen = store.Get(key);
            Assert.True(frozen.Locked);
            Assert.NotEmpty(frozen.Waypoints);
            Assert.NotNull(frozen.SourceAnchor);

            menu = new ContextMenuStrip();
            eel.AppendAdditionalMenuItems(menu);
            // Unfreezing removes the stored entry altogether rather than only unlocking it, and
            // undo brings the locked entry back.
            Host.Click(menu, "Unfreeze every wire");
            Assert.Null(store.Get(key));
            _document.UndoServer.Undo();
            Assert.True(store.Get(key).Locked);

            // This red style is unlocked and keyed to a random source guid that matches no wire.
            // With the frozen entry the store holds 2; after the reset it holds 1, and that one is
            // still the locked entry.
            store.Set(new WireKey(System.Guid.NewGuid(), gate.Params.Input[1].InstanceGuid), new WireStyle { Colour = Color.Red });
            menu = new ContextMenuStrip();
            eel.AppendAdditionalMenuItems(menu);
            Host.Click(menu, "Reset all wires");
            Assert.Equal(1, store.Count);
            Assert.True(store.Get(key).Locked);

            menu = new ContextMenuStrip();
            eel.AppendAdditionalMenuItems(menu);
            // Cleared first so the assertions can only see text put there by this click.
            Clipboard.Clear();
            Host.Click(menu, "Copy wire spacing report");
            Assert.StartsWith("Eel wire spacing report", Clipboard.GetText());
            // The single source-to-gate wire is counted as "wires: 1,".
            Assert.Contains("wires: 1,", Clipboard.GetText());
        }

        [Fact]
        public void MakeRoomWidensACrowdedChannelAsOneUndoStep()
        {
            var eel = Host.Add(_document, new EelSettings(), 40, 600);
            var gate = Host.Add(_document, new GateComponent(), 160, 300);
            // The gate starts with two inputs; registering at indexes 2 to 5 gives six, followed
            // by the maintenance call Grasshopper expects after inputs change.
            for (int i = 2; i < 6; i++) gate.Params.RegisterInputParam(gate.CreateParameter(GH_ParameterSide.Input, i), i);
            gate.VariableParameterMaintenance();
            // Six sources stacked 100 units apart at x 20 feed a gate at x 160, crowding their
            // wires into the narrow gap between them.
            for (int i = 0; i < 6; i++)
                gate.Params.Input[i].AddSource(Host.Source(_document, 20, i * 100, Host.Numbers(i)));
            _document.NewSolution(true);
            var before = gate.Attributes.Pivot;

            var menu = new ContextMenuStrip();
            eel.AppendAdditionalMenuItems(menu);
            Host.Click(menu, "Make room for wires");
            // The command must move the gate to the right; the status text is passed as the
            // failure message so a refusal shows its reason.
            Assert.True(gate.Attributes.Pivot.X > before.X, Host.Editor.StatusText);
            Assert.StartsWith("Widened ", Host.Editor.StatusText);
            // One undo restores the original pivot, so the move is recorded as a single step.
            _document.UndoServer.Undo();
            Assert.Equal(before, gate.Attributes.Pivot);
        }

        [Fact]
        public void GatePassesTheLiveInputsMergedWithTheirPaths()
        {
            var gate = Host.Add(_document, new GateComponent(), 300, 100);
            var numbers = Host.Source(_document, 20, 40, Host.Numbers(1, 2));
            var words = Host.Source(_document, 20, 100);
            // The word sits on path {1;2}, unlike the numbers on {0}, so the merged output keeps
            // both paths apart.
            words.PersistentData.Append(new GH_String("w"), new GH_Path(1, 2));
            gate.Params.Input[0].AddSource(numbers);
            gate.Params.Input[1].AddSource(words);
            _document.NewSolution(true);
            // No input has been pressed yet, so the output stays empty and the gate says so in a
            // Blank-level message.
            Assert.True(gate.Params.Output[0].VolatileData.IsEmpty);
            Assert.Contains(gate.RuntimeMessages(GH_RuntimeMessageLevel.Blank), m => m.StartsWith("No input is live"));

            var buttons = Host.Field<RectangleF[]>(gate.Attributes, "_buttons");
            // Clicking the second button alone makes input 1 live, and only its {1;2} branch
            // passes.
            gate.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(Host.Centre(buttons[1])));
            Assert.Equal("{1;2}w", Host.Flat(gate.Params.Output[0].VolatileData));
            // Press with true adds input 0 without releasing input 1; after ExpireSolution
            // recomputes, the output holds both in input order, {0}1 {0}2 then {1;2}w.
            gate.Press(0, true);
            gate.ExpireSolution(true);
            Assert.Equal("{0}1 {0}2 {1;2}w", Host.Flat(gate.Params.Output[0].VolatileData));
            // Press with false makes that input the only live one, so input 1 drops out; a second
            // such press on the same input turns it off, leaving none live.
            gate.Press(0, false);
            Assert.True(gate.IsLive(0) && !gate.IsLive(1));
            gate.Press(0, false);
            Assert.False(gate.IsLive(0));

            // The live state survives a save and reopen, and undoing the press sets input 1 back
            // to off.
            gate.Press(1, false);
            Assert.True(Reopened(_document, gate).IsLive(1));
            _document.UndoServer.Undo();
            Assert.False(gate.IsLive(1));
        }

        [Fact]
        public void NewGatePassesItsLiveInputWhileAnotherIsUnwired()
        {
            var gate = Host.Add(_document, new GateComponent(), 300, 100);
            gate.Params.Input[0].AddSource(Host.Source(_document, 20, 40, Host.Numbers(1)));
            // The press comes before the first solution while input 1 has no source; input 0's
            // data must still pass.
            gate.Press(0, false);
            _document.NewSolution(true);
            Assert.Equal("{0}1", Host.Flat(gate.Params.Output[0].VolatileData));
        }

        [Fact]
        public void GateKeepsTwoToTenNamedInputs()
        {
            var gate = Host.Add(_document, new GateComponent(), 300, 100);
            // With two inputs, removal is refused: two is the lower bound.
            Assert.False(gate.CanRemoveParameter(GH_ParameterSide.Input, 1));
            var menu = new ContextMenuStrip();
            gate.AppendMenuItems(menu);
            Host.Click(menu, "Add input");
            // The added third input is named by its position and is optional.
            Assert.Equal("Input 3", gate.Params.Input[2].NickName);
            Assert.True(gate.Params.Input[2].Optional);
            gate.Params.Input[0].NickName = "mine";
            gate.Press(0, false);
            // Inserting at index 0 until CanInsertParameter refuses fills the gate up to
            // GateComponent.Most.
            while (gate.CanInsertParameter(GH_ParameterSide.Input, gate.Params.Input.Count))
                gate.Params.RegisterInputParam(gate.CreateParameter(GH_ParameterSide.Input, 0), 0);
            gate.VariableParameterMaintenance();
            Assert.Equal(GateComponent.Most, gate.Params.Input.Count);
            // The new input at index 0 takes the name "Input 1", while the custom nickname "mine"
            // is kept, so it can be found below.
            Assert.Equal("Input 1", gate.Params.Input[0].NickName);
            // The live input stays live as inputs come and go above it.
            int mine = gate.Params.Input.FindIndex(p => p.NickName == "mine");
            Assert.True(gate.IsLive(mine) && !gate.IsLive(0));
            // Removing the top input moves "mine" down one index, and its live flag moves with it.
            Assert.True(gate.DestroyParameter(GH_ParameterSide.Input, 0));
            gate.Params.UnregisterInputParameter(gate.Params.Input[0]);
            Assert.True(gate.IsLive(mine - 1) && !gate.IsLive(mine));

            // One undo leaves the gate with two inputs again.
            _document.UndoServer.Undo();
            Assert.Equal(2, gate.Params.Input.Count);
        }

        [Fact]
        public void LegendColoursByTypeNamesColoursAndRecoloursFamilies()
        {
            var legend = Host.Add(_document, new LegendComponent(), 600, 40);
            var numbers = Host.Source(_document, 20, 40, Host.Numbers(1));
            var gate = Host.Add(_document, new GateComponent(), 300, 100);
            gate.Params.Input[0].AddSource(numbers);
            _document.NewSolution(true);
            // Single requires exactly one run: the one wire from the number source to the gate.
            var run = WireGraph.Runs(_document, DocumentBinder.For(_document)).Single();

            var canvas = Host.Editor.Canvas;
            // With auto colour on, the run gets the legend's colour for its family, and Value is
            // the only family in use.
            legend.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(Host.Field<RectangleF>(legend.Attributes, "_autoSwitch"))));
            Assert.True(legend.AutoColour);
            Assert.Equal(legend.ColourFor(WireFamily.Value), WireLabels.AutoColourFor(legend, run));
            Assert.Equal(new[] { WireFamily.Value }, LegendComponent.FamiliesInUse(_document).ToArray());

            // With labels on, the run from a number source is labelled "Numbers".
            legend.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(Host.Field<RectangleF>(legend.Attributes, "_labelSwitch"))));
            Assert.Equal("Numbers", WireLabels.TextFor(legend, run));

            legend.Attributes.PerformLayout();
            var rows = Host.Field<System.Collections.IList>(legend.Attributes, "_rows");
            // A click on the first row's box opens a swatch menu; choosing Rose sets the Value
            // family to swatch 13.
            legend.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(Host.Field<RectangleF>(rows[0], "Box"))));
            var menu = Host.OpenedMenu();
            Host.Click(menu, "Rose");
            menu.Close();
            Assert.Equal(WirePalette.Swatches[13].Value.ToArgb(), legend.ColourFor(WireFamily.Value).Value.ToArgb());

            // A stored red style adds a row for red, read as the last row once the layout is
            // expired and rebuilt.
            DocumentBinder.For(_document).Set(run.Key, new WireStyle { Colour = Color.Red });
            legend.Attributes.ExpireLayout();
            legend.Attributes.PerformLayout();
            var named = Host.Field<System.Collections.IList>(legend.Attributes, "_rows").Cast<object>().Last();
            // "  hot " is stored trimmed as "hot"; a single space then clears the meaning to an
            // empty string.
            foreach (var text in new[] { "  hot ", " " })
            {
                legend.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(Host.Field<RectangleF>(named, "Box"))));
                var naming = Host.OpenedMenu();
                var box = naming.Items.OfType<ToolStripTextBox>().Single();
                box.Text = text;
                // OnKeyDown is not public, so it is called by reflection to deliver Return as a
                // key press in the box would.
                typeof(ToolStripTextBox).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
                // Closed from Return, the menu still holds the keyboard, so it must not be freed.
                Application.DoEvents();
                Assert.False(naming.IsDisposed);
                if (text != " ") Assert.Equal("hot", legend.MeaningFor(Color.Red));
            }
            Assert.Equal(string.Empty, legend.MeaningFor(Color.Red));

            legend.SetMeaning(Color.Red, "hot");
            var reopened = Reopened(_document, legend);
            // Reopening keeps auto colour, labels, the meaning given to red and the family colour
            // chosen from the menu.
            Assert.True(reopened.AutoColour && reopened.ShowLabels);
            Assert.Equal("hot", reopened.MeaningFor(Color.Red));
            Assert.Equal(legend.ColourFor(WireFamily.Value), reopened.ColourFor(WireFamily.Value));
        }

        [Fact]
        public void LegendKnobsFollowUndoAndRowsFollowTheWireStyles()
        {
            var legend = Host.Add(_document, new LegendComponent(), 600, 40);
            var store = DocumentBinder.For(_document);
            var red = new WireKey(System.Guid.NewGuid(), System.Guid.NewGuid());
            store.Set(red, new WireStyle { Colour = Color.Red });
            store.Set(new WireKey(System.Guid.NewGuid(), System.Guid.NewGuid()), new WireStyle { Colour = Color.Blue, Locked = true });
            // Rows follow the store directly: two stored styles give two rows, and removing one
            // drops a row with no explicit relayout.
            Assert.Equal(2, Host.Field<System.Collections.IList>(legend.Attributes, "_rows").Count);
            store.Remove(red);
            Assert.Single(Host.Field<System.Collections.IList>(legend.Attributes, "_rows"));

            var labels = Host.Field<RectangleF>(legend.Attributes, "_labelSwitch");
            legend.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(Host.Centre(labels)));
            // The knob value is a float that reaches 1 only after some time, so the test waits for
            // it rather than reading it at once.
            Host.Until(() => Host.Field<float>(legend.Attributes, "_labelsOn") == 1);
            // Undo turns ShowLabels off at once, and the knob value then returns to 0.
            _document.UndoServer.Undo();
            Assert.False(legend.ShowLabels);
            Host.Until(() => Host.Field<float>(legend.Attributes, "_labelsOn") == 0);
            Assert.Equal(0f, Host.Field<float>(legend.Attributes, "_labelsOn"));
        }

        [Fact]
        public void LegendWarnsForASecondAndKeepsItsKeyBehindTheLicence()
        {
            var legend = Host.Add(_document, new LegendComponent(), 600, 40);
            // A second legend makes the first one warn, yet In still returns the first.
            Host.Add(_document, new LegendComponent(), 600, 300);
            _document.NewSolution(true);
            Assert.Equal(GH_RuntimeMessageLevel.Warning, legend.RuntimeMessageLevel);
            Assert.Same(legend, LegendComponent.In(_document));

            // A stored style gives the legend something to show while ShowLegend is on.
            DocumentBinder.For(_document).Set(new WireKey(System.Guid.NewGuid(), System.Guid.NewGuid()), new WireStyle { Colour = Color.Red });
            Assert.True(legend.ShowLegend);
            var knob = Host.Field<RectangleF>(legend.Attributes, "_legendSwitch");
            using (var picture = Host.Paint())
            {
                // The test expects this fixed grey at the point 40 units in from the right and top
                // edges, not the key, since no licence is active.
                Assert.Equal(Color.FromArgb(212, 208, 200).ToArgb(), picture.GetPixel(picture.Width - 40, 40).ToArgb());
                // The capsule keeps its face: the Show key knob is not covered by a plain box.
                Assert.Equal(Color.White.ToArgb(), picture.GetPixel((int)(knob.Right - knob.Height / 2), (int)Host.Centre(knob).Y).ToArgb());
            }
        }

        [Fact]
        public void StickyEditsResizesRecoloursAndKeepsItAll()
        {
            var note = Host.Add(_document, new StickyComponent(), 100, 100);
            var canvas = Host.Editor.Canvas;
            // The double click opens a modal window; a WinForms timer still fires every 50 ms in
            // its message loop, finds the window titled "Sticky", fills its text box and closes it
            // with the chosen result.
            var timer = new Timer { Interval = 50 };
            string typed = "first";
            DialogResult answer = DialogResult.OK;
            timer.Tick += (s, e) =>
            {
                var window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Sticky");
                if (window == null) return;
                // The timer stops itself once it finds the window and is started again for the
                // second edit.
                timer.Stop();
                window.Controls.OfType<TextBox>().Single().Text = typed;
                window.DialogResult = answer;
            };
            timer.Start();
            note.Attributes.RespondToMouseDoubleClick(canvas, Host.Mouse(new PointF(120, 120)));
            Assert.Equal("first", note.Text);
            typed = "dropped";
            // Closing with Cancel must leave the earlier text in place.
            answer = DialogResult.Cancel;
            timer.Start();
            note.Attributes.RespondToMouseDoubleClick(canvas, Host.Mouse(new PointF(120, 120)));
            Assert.Equal("first", note.Text);

            var grip = ((StickyAttributes)note.Attributes).Grip;
            // Cleared first so the interaction started by the grip press can be read back below.
            canvas.ActiveInteraction = null;
            note.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(grip)));
            var resize = canvas.ActiveInteraction;
            // Releasing 500 units left clamps the width to MinWidth, while 30 units down leaves a
            // height of 134.
            resize.RespondToMouseUp(canvas, Host.Mouse(new PointF(Host.Centre(grip).X - 500, Host.Centre(grip).Y + 30)));
            Assert.Equal(StickyComponent.MinWidth, note.NoteWidth);
            Assert.Equal(134f, note.NoteHeight);
            note.Attributes.RespondToMouseDown(canvas, Host.Mouse(Host.Centre(((StickyAttributes)note.Attributes).Grip)));
            canvas.ActiveInteraction.RespondToMouseMove(canvas, Host.Mouse(new PointF(600, 600)));
            // Escape during a drag cancels it: the move to (600, 600) leaves the width at
            // MinWidth.
            canvas.ActiveInteraction.RespondToKeyDown(canvas, new KeyEventArgs(Keys.Escape));
            Assert.Equal(StickyComponent.MinWidth, note.NoteWidth);

            var menu = new ContextMenuStrip();
            note.AppendAdditionalMenuItems(menu);
            Host.Click(menu, "Rose");
            // Rose is swatch 13; text, colour and height then survive a reopen, and undo returns
            // the colour to swatch 1, the one it had before Rose.
            Assert.Equal(WirePalette.Swatches[13].Value.ToArgb(), note.Colour.ToArgb());

            var reopened = Reopened(_document, note);
            Assert.Equal("first", reopened.Text);
            Assert.Equal(note.Colour.ToArgb(), reopened.Colour.ToArgb());
            Assert.Equal(134f, reopened.NoteHeight);
            _document.UndoServer.Undo();
            Assert.Equal(WirePalette.Swatches[1].Value.ToArgb(), note.Colour.ToArgb());
        }

        [Fact]
        public void ReceiverOutputsItsSendersTreeAndWarnsWhenDetached()
        {
            var numbers = Host.Source(_document, 20, 40, Host.Numbers(1, 2));
            var receiver = Host.Add(_document, new EelReceiver(), 400, 40);
            var sender = Host.Add(_document, new EelSender { NickName = "a" }, 200, 40);
            sender.Params.Input[0].AddSource(numbers);
            _document.NewSolution(true);

            // Painted without a licence: the tag keeps its face and Grasshopper's wire into it shows.
            using (var picture = new Bitmap(Host.Editor.Canvas.Width, Host.Editor.Canvas.Height))
            {
                // The whole document is painted into a bitmap and then sampled at two points.
                using (var graphics = Graphics.FromImage(picture)) Host.Editor.Canvas.PaintDocument(graphics);
                var face = Host.Centre(Host.Field<RectangleF>(sender.Attributes, "SwatchBox", typeof(WirelessAttributes)));
                // The centre of the sender's swatch box shows the capsule edge colour.
                Assert.Equal(EelTheme.CapsuleEdge.ToArgb(), picture.GetPixel((int)face.X, (int)face.Y).ToArgb());
                PointF from = numbers.Attributes.OutputGrip, to = sender.Params.Input[0].Attributes.InputGrip;
                // The midpoint between the source's output grip and the sender's input grip must
                // differ from the canvas background, showing the wire is drawn.
                Assert.NotEqual(GH_Skin.canvas_back.ToArgb(), picture.GetPixel((int)((from.X + to.X) / 2), (int)((from.Y + to.Y) / 2)).ToArgb());
            }

            Assert.Equal(new[] { "a" }, WirelessRegistry.Channels(_document));
            // Tuning to the sender's nickname gives the receiver the sender's tree, {0}1 {0}2.
            receiver.Tune("a");
            Assert.Equal("{0}1 {0}2", Host.Flat(receiver.Params.Output[0].VolatileData));

            // Appending 3 and expiring only the source carries the new item through to the
            // receiver.
            numbers.PersistentData.Append(new GH_Number(3), new GH_Path(0));
            numbers.ExpireSolution(true);
            Assert.Equal("{0}1 {0}2 {0}3", Host.Flat(receiver.Params.Output[0].VolatileData));

            var menuButton = Host.Field<RectangleF>(receiver.Attributes, "_menu");
            receiver.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(Host.Centre(menuButton)));
            var menu = Host.OpenedMenu();
            // Choosing None detaches the receiver: its output empties and it warns; undo brings
            // channel "a" back.
            Host.Click(menu, "None");
            menu.Close();
            Assert.True(receiver.Params.Output[0].VolatileData.IsEmpty);
            Assert.Equal(GH_RuntimeMessageLevel.Warning, receiver.RuntimeMessageLevel);
            _document.UndoServer.Undo();
            Assert.Equal("a", receiver.Channel);

            // A second sender named "A" makes the first one warn, so names that differ only in
            // case count as the same channel.
            Host.Add(_document, new EelSender { NickName = "A" }, 200, 200);
            _document.NewSolution(true);
            Assert.Contains(sender.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.StartsWith("More than one sender"));

            var swatch = Host.Field<RectangleF>(receiver.Attributes, "SwatchBox", typeof(WirelessAttributes));
            receiver.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(Host.Centre(swatch)));
            menu = Host.OpenedMenu();
            // Teal is swatch 4; after reopening, the receiver keeps its accent and channel and
            // gets the sender's three items again.
            Host.Click(menu, "Teal");
            menu.Close();
            var back = Reopened(_document, receiver);
            Assert.Equal(WirePalette.Swatches[4].Value.ToArgb(), back.Accent.Value.ToArgb());
            Assert.Equal("a", back.Channel);
            Assert.Equal("{0}1 {0}2 {0}3", Host.Flat(back.Params.Output[0].VolatileData));
        }

        [Fact]
        public void ReceiverEmptiesWhenItsSendersInputEmpties()
        {
            var gate = Host.Add(_document, new GateComponent(), 100, 40);
            gate.Params.Input[0].AddSource(Host.Source(_document, 20, 40, Host.Numbers(1, 2)));
            gate.Params.Input[1].AddSource(Host.Source(_document, 20, 100, Host.Numbers(3)));
            var sender = Host.Add(_document, new EelSender { NickName = "a" }, 200, 40);
            sender.Params.Input[0].AddSource(gate.Params.Output[0]);
            var receiver = Host.Add(_document, new EelReceiver(), 400, 40);
            receiver.Tune("a");
            // Button 0 toggles input 0, whose branch is {0}1 {0}2.
            var button = Host.Centre(Host.Field<RectangleF[]>(gate.Attributes, "_buttons")[0]);

            // The first click makes input 0 live, and its data reaches the receiver through the
            // sender without an explicit solution.
            gate.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(button));
            Assert.Equal("{0}1 {0}2", Host.Flat(receiver.Params.Output[0].VolatileData));
            // A second click turns input 0 off, so the gate's output empties and the receiver's
            // must empty too.
            gate.Attributes.RespondToMouseDown(Host.Editor.Canvas, Host.Mouse(button));
            Assert.True(receiver.Params.Output[0].VolatileData.IsEmpty);
        }
    }
}
