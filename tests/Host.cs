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

        /// <summary>The document painted once on the canvas, into a bitmap.</summary>
        public static Bitmap Paint(Action<Grasshopper.GUI.Canvas.GH_Canvas> during = null)
        {
            var canvas = Editor.Canvas;
            var bitmap = new Bitmap(1000, 700);
            using (var graphics = Graphics.FromImage(bitmap)) canvas.PaintDocument(graphics);
            return bitmap;
        }
    }
}
