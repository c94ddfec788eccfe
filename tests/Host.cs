using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Eel.Gh;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eel.Tests
{
    /// <summary>
    /// Loads Eel on the Grasshopper stand-in as the start program does, and builds documents
    /// on it for the tests.
    /// </summary>
    internal static class Host
    {
        static GH_DocumentEditor _editor;

        /// <summary>The editor, made once after the plug-in has loaded, as Grasshopper does.</summary>
        public static GH_DocumentEditor Editor
        {
            get
            {
                if (_editor != null) return _editor;
                foreach (var type in typeof(EelPriority).Assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    if (typeof(GH_AssemblyPriority).IsAssignableFrom(type)) ((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad();
                    if (typeof(IGH_DocumentObject).IsAssignableFrom(type)) Instances.ComponentServer.AddProxy(() => (IGH_DocumentObject)Activator.CreateInstance(type));
                }
                _editor = new GH_DocumentEditor();
                _editor.CreateControl();
                return _editor;
            }
        }

        /// <summary>A new document shown on the editor's canvas.</summary>
        public static GH_Document Document()
        {
            var document = new GH_Document();
            Instances.DocumentServer.AddDocument(document);
            Editor.Canvas.Document = document;
            Editor.Canvas.ActiveInteraction = null;
            WireEditor.ClearSelection();
            WireIsolation.Clear();
            return document;
        }

        /// <summary>The document saved as archive text and read back into a new one, solved.</summary>
        public static GH_Document Reopen(GH_Document document)
        {
            var archive = new GH_IO.Serialization.GH_Archive();
            archive.AppendObject(document, "Definition");
            var copy = new GH_Document();
            var read = new GH_IO.Serialization.GH_Archive();
            Assert.True(read.Deserialize_Xml(archive.Serialize_Xml()) && read.ExtractObject(copy, "Definition"));
            copy.NewSolution(true);
            return copy;
        }

        public static T Add<T>(GH_Document document, T obj, float x, float y) where T : IGH_DocumentObject
        {
            obj.Attributes.Pivot = new PointF(x, y);
            document.AddObject(obj, false);
            return obj;
        }

        /// <summary>A free-floating data source holding the items in branch {0}.</summary>
        public static Param_GenericObject Source(GH_Document document, float x, float y, params IGH_Goo[] items)
        {
            var source = new Param_GenericObject { NickName = "Source" };
            foreach (var item in items) source.PersistentData.Append(item, new GH_Path(0));
            return Add(document, source, x, y);
        }

        public static IGH_Goo[] Numbers(params double[] values) => values.Select(v => (IGH_Goo)new GH_Number(v)).ToArray();

        /// <summary>Every item of a tree as text, with its path, in order.</summary>
        public static string Flat(IGH_Structure tree)
            => string.Join(" ", tree.Paths.SelectMany(p => tree.get_Branch(p).Cast<object>().Select(i => p + i.ToString())));

        /// <summary>The item of that text in a drop-down, clicked.</summary>
        public static void Click(ToolStrip menu, string text)
        {
            var item = Find(menu.Items, text);
            Assert.True(item != null, "no menu item " + text);
            Assert.True(item.Enabled, text + " is disabled");
            item.PerformClick();
        }

        public static ToolStripItem Find(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Text == text) return item;
                if (item is ToolStripMenuItem parent && Find(parent.DropDownItems, text) is ToolStripItem found) return found;
            }
            return null;
        }

        /// <summary>The drop-down menu opened last, which the code under test shows by itself.</summary>
        public static ToolStripDropDown OpenedMenu()
        {
            var all = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return all.Select(w => w.Target).OfType<ToolStripDropDown>().Last(m => m.Visible);
        }

        /// <summary>
        /// The document painted once into a bitmap, with Eel's wires and dimming painted as the
        /// canvas events do once the licence check has passed.
        /// </summary>
        public static Bitmap Paint()
        {
            var canvas = Editor.Canvas;
            var bitmap = new Bitmap(canvas.Width, canvas.Height);
            canvas.CanvasPostPaintWires += WirePainter.PaintWires;
            canvas.CanvasPostPaintObjects += WirePainter.DimObjects;
            try
            {
                using (var graphics = Graphics.FromImage(bitmap)) canvas.PaintDocument(graphics);
            }
            finally
            {
                canvas.CanvasPostPaintWires -= WirePainter.PaintWires;
                canvas.CanvasPostPaintObjects -= WirePainter.DimObjects;
            }
            return bitmap;
        }

        /// <summary>
        /// A private field of an object, or of a type when the object is null; attributes are
        /// laid out first, as the canvas does before it hands them a click.
        /// </summary>
        public static T Field<T>(object owner, string name, Type type = null)
        {
            (owner as IGH_Attributes)?.PerformLayout();
            return (T)(type ?? owner.GetType()).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        /// <summary>A left click at a canvas point, as the canvas hands it to attributes.</summary>
        public static GH_CanvasMouseEvent Mouse(PointF at, MouseButtons button = MouseButtons.Left)
            => new GH_CanvasMouseEvent(Editor.Canvas.Viewport, new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0));

        public static PointF Centre(RectangleF box) => new PointF(box.X + box.Width / 2, box.Y + box.Height / 2);

        /// <summary>Pumps the editor's messages until the condition holds or 20 seconds pass.</summary>
        public static void Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}
