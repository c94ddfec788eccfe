/*
 * Saves a small document to a temporary archive file, reads it back into a new GH_Document and
 * checks what survives the round trip. A numbers source feeds the gate's second input, the gate's
 * state for that input is set, a sticky note holds text, and one wire gets a red style. After the
 * reopened document is solved, the test checks the gate's pivot, its wire, that input's state, its
 * output, the note's text and the wire's colour.
 */
using System.IO;
using Eel.Gh;
using Eel.Gh.Gate;
using Eel.Gh.Sticky;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Xunit;

namespace Eel.Tests
{
    public class StartTests
    {
        [Fact]
        public void SavedDocumentReopensWithPlacesWiresStylesAndSettings()
        {
            var document = Host.Document();
            var source = Host.Source(document, 10, 20, Host.Numbers(1, 2));
            var gate = Host.Add(document, new GateComponent(), 200, 40);
            var note = Host.Add(document, new StickyComponent { Text = "kept" }, 400, 40);
            gate.Params.Input[1].AddSource(source);
            // Sets the gate's state for input 1 before saving, so the reopened gate's IsLive(1)
            // shows whether that state was written and read back.
            gate.Press(1, false);
            // The key pairs the source's and the input's InstanceGuid, and both are saved with the
            // objects, so the same key also finds the style in the reopened document.
            var key = new Core.WireKey(source.InstanceGuid, gate.Params.Input[1].InstanceGuid);
            DocumentBinder.For(document).Set(key, new Core.WireStyle { Colour = System.Drawing.Color.Red });

            var archive = new GH_Archive();
            archive.AppendObject(document, "Definition");
            string file = Path.GetTempFileName();
            archive.WriteToFile(file);

            var reopened = new GH_Document();
            var read = new GH_Archive();
            Assert.True(read.ReadFromFile(file) && read.ExtractObject(reopened, "Definition"));
            // The read-back document has no computed data until it is solved, so the output
            // assertion below needs this solution first.
            reopened.NewSolution(true);

            var gate2 = (GateComponent)reopened.FindObject(gate.InstanceGuid);
            Assert.Equal(gate.Attributes.Pivot, gate2.Attributes.Pivot);
            Assert.Equal(source.InstanceGuid, gate2.Params.Input[1].Sources[0].InstanceGuid);
            Assert.True(gate2.IsLive(1));
            // The source's two numbers, 1 and 2, reach the gate's first output, each shown under
            // path {0} in Host.Flat's text.
            Assert.Equal("{0}1 {0}2", Host.Flat(gate2.Params.Output[0].VolatileData));
            Assert.Equal("kept", ((StickyComponent)reopened.FindObject(note.InstanceGuid)).Text);
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), DocumentBinder.For(reopened).Get(key).Colour.Value.ToArgb());
        }
    }
}
