// The start program: loads Eel as Grasshopper would and opens a document in the editor window.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace EelStart
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The plug-in is loaded from beside the executable. Info is null when it has no
            // assembly description, which is why the title line uses null-conditional access.
            var info = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Eel.dll"));

            // KeyPreview lets the form see Ctrl+S before the focused canvas handles it.
            var editor = new GH_DocumentEditor { KeyPreview = true };
            string path = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
            // A path to a missing file still opens the sample, but the path is kept, so Ctrl+S
            // creates that file.
            GH_Document document = path != null && File.Exists(path) ? Open(path) : Sample();
            // With no argument, saving goes to eel-sample.ghx, resolved against the current
            // working directory.
            path = path ?? Path.GetFullPath("eel-sample.ghx");
            Instances.DocumentServer.AddDocument(document);
            editor.Canvas.Document = document;
            editor.Text = info?.Name + " " + info?.AssemblyVersion + " - " + path;
            // The whole document is solved once before the window opens.
            document.NewSolution(true);

            editor.KeyDown += (s, e) =>
            {
                if (!e.Control || e.KeyCode != Keys.S) return;
                var archive = new GH_Archive();
                // It is stored under "Definition", the same name Open extracts, so a saved file
                // opens again.
                archive.AppendObject(document, "Definition");
                archive.WriteToFile(path);
                editor.SetStatusBarEvent(new GH_RuntimeMessage("Saved " + path, GH_RuntimeMessageLevel.Blank));
                // Marked handled so the key goes no further once saved.
                e.Handled = true;
            };
            Application.Run(editor);
        }

        /// <summary>
        /// Loads the plug-in's assembly, runs its priority loaders and offers its objects by
        /// component id; returns its description.
        /// </summary>
        private static GH_AssemblyInfo Load(string file)
        {
            var assembly = Assembly.LoadFrom(file);
            // Only concrete types with a public parameterless constructor are kept, since each is
            // created with Activator.
            var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            // The priority loaders run before any objects are offered to the component server.
            foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                ((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad();
            foreach (var type in types.Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t)))
                Instances.ComponentServer.AddProxy(() => (IGH_DocumentObject)Activator.CreateInstance(type));
            // Only the first assembly description found is used.
            var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            return infoType == null ? null : (GH_AssemblyInfo)Activator.CreateInstance(infoType);
        }

        private static GH_Document Open(string path)
        {
            var archive = new GH_Archive();
            var document = new GH_Document { FilePath = path };
            // An unreadable file or one without a "Definition" entry throws instead of opening an
            // empty document.
            if (!archive.ReadFromFile(path) || !archive.ExtractObject(document, "Definition"))
                throw new InvalidDataException("Not a document: " + path);
            return document;
        }

        /// <summary>Eel's components with a few sources and plain wires between them.</summary>
        private static GH_Document Sample()
        {
            var document = new GH_Document();
            // Objects are emitted by component id from the proxies Load registered, so Load must
            // run before Sample.
            IGH_DocumentObject Place(string guid, float x, float y, string nickname = null)
            {
                var obj = Instances.ComponentServer.EmitObject(new Guid(guid));
                obj.Attributes.Pivot = new PointF(x, y);
                if (nickname != null) obj.NickName = nickname;
                document.AddObject(obj, false);
                return obj;
            }
            Param_GenericObject Source(string nickname, float x, float y, params IGH_Goo[] items)
            {
                var source = new Param_GenericObject { NickName = nickname };
                // Every item goes into the single branch {0}.
                foreach (var item in items) source.PersistentData.Append(item, new GH_Path(0));
                source.Attributes.Pivot = new PointF(x, y);
                document.AddObject(source, false);
                return source;
            }

            Place("b7d94e11-3c68-4a52-9f07-6e2a5d18c430", 40, 40);
            Place("41f6b7d9-0c25-4e83-9a6b-52d8137ec904", 40, 110);
            Place("9e5b2140-7c83-4a6f-b219-8d40e6c5a731", 700, 60);
            var numbers = Source("Numbers", 40, 420, new GH_Number(1), new GH_Number(2), new GH_Number(3));
            var text = Source("Text", 40, 480, new GH_String("alpha"), new GH_String("beta"));
            // The cast throws if that id emits something other than a component.
            var gate = (IGH_Component)Place("d4a7c318-6f52-4b09-8e6d-1c73b5a09f42", 300, 420);
            var send = (IGH_Component)Place("2c8f5a41-9e7b-4d06-8b13-6f4a2d95c718", 520, 450, "a");
            // Its id matches EelReceiver, whose channel is its nickname. Sharing the nickname "a"
            // with the object placed before it ties the two together without a wire.
            var receive = (IGH_Component)Place("6d1e9b37-4a85-4f2c-b6d0-3e7c8a15f294", 640, 450, "a");
            // An empty source with no items serves as a sink for the receiver's output.
            var result = Source("Result", 840, 440);
            gate.Params.Input[0].AddSource(numbers);
            gate.Params.Input[1].AddSource(text);
            send.Params.Input[0].AddSource(gate.Params.Output[0]);
            result.AddSource(receive.Params.Output[0]);
            return document;
        }
    }
}
