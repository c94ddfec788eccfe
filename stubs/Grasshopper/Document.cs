// Stands in for Grasshopper: documents, their solutions, undo and the document server.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Grasshopper
{
    /// <summary>The host's global objects.</summary>
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_DocumentEditor DocumentEditor { get; set; }
        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        public static event CanvasCreatedEventHandler CanvasCreated;

        internal static void OnCanvasCreated(GH_Canvas canvas)
        {
            if (ActiveCanvas == null) ActiveCanvas = canvas;
            CanvasCreated?.Invoke(canvas);
        }
    }
}

namespace Grasshopper.Kernel
{
    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document) { Document = document; }
        public GH_Document Document { get; }
    }

    /// <summary>Named text values saved with a document.</summary>
    public class GH_ValueTable
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetValue(string name, string fallback) => Values.TryGetValue(name, out var value) ? value : fallback;
        public void SetValue(string name, string value) => Values[name] = value;
    }

    /// <summary>The open documents.</summary>
    public class GH_DocumentServer
    {
        public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);

        private readonly List<GH_Document> _documents = new List<GH_Document>();
        public event DocumentRemovedEventHandler DocumentRemoved;

        public void AddDocument(GH_Document document) { if (!_documents.Contains(document)) _documents.Add(document); }

        public void RemoveDocument(GH_Document document)
        {
            if (_documents.Remove(document)) DocumentRemoved?.Invoke(this, document);
        }
    }

    /// <summary>A definition: its objects, the wires between their parameters, its values and its undo history.</summary>
    public class GH_Document : GH_ISerializable
    {
        public delegate void ObjectsAddedEventHandler(object sender, GH_DocObjectEventArgs e);
        public delegate void SolutionEndEventHandler(object sender, GH_SolutionEventArgs e);
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _solving, _again;

        public GH_Document()
        {
            UndoServer = new GH_UndoServer(this);
            UndoUtil = new GH_UndoUtil(this);
        }

        public event ObjectsAddedEventHandler ObjectsAdded;
        public event SolutionEndEventHandler SolutionEnd;

        public Guid DocumentID { get; } = Guid.NewGuid();
        public string FilePath { get; set; }
        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public GH_ValueTable ValueTable { get; } = new GH_ValueTable();
        public GH_UndoServer UndoServer { get; }
        public GH_UndoUtil UndoUtil { get; }

        public void AddObject(IGH_DocumentObject obj, bool update) => AddObjects(new[] { obj }, true);

        /// <summary>Adds objects, joins their saved wires and announces them together.</summary>
        public void AddObjects(IEnumerable<IGH_DocumentObject> objects, bool announce)
        {
            var added = objects.Where(o => o != null && !_objects.Contains(o)).ToList();
            foreach (var obj in added)
            {
                _objects.Add(obj);
                ((GH_DocumentObject)obj).Document = this;
            }
            ResolveSources();
            foreach (var obj in added) obj.AddedToDocument(this);
            if (announce && added.Count > 0) ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, added));
        }

        /// <summary>Removes objects and every wire into or out of them.</summary>
        public void RemoveObjects(IEnumerable<IGH_DocumentObject> objects)
        {
            foreach (var obj in objects.ToList())
            {
                if (!_objects.Remove(obj)) continue;
                foreach (var param in ParamsOf(obj))
                {
                    foreach (var source in param.Sources.ToList()) param.RemoveSource(source);
                    foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
                }
                obj.RemovedFromDocument(this);
                ((GH_DocumentObject)obj).Document = null;
                foreach (var recipient in Downstream(obj)) ExpireDownstream(recipient);
            }
        }

        public IGH_DocumentObject FindObject(Guid id) => _objects.FirstOrDefault(o => o.InstanceGuid == id);

        public IGH_Param FindParameter(Guid id) => _objects.SelectMany(ParamsOf).FirstOrDefault(p => p.InstanceGuid == id);

        public List<IGH_DocumentObject> SelectedObjects() => _objects.Where(o => o.Attributes.Selected).ToList();

        internal static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component component) return component.Params.Input.Concat(component.Params.Output);
            return obj is IGH_Param param ? new[] { param } : Enumerable.Empty<IGH_Param>();
        }

        private static IEnumerable<GH_ActiveObject> Downstream(IGH_DocumentObject obj)
            => ParamsOf(obj).SelectMany(p => p.Recipients).Select(r => r.Attributes.GetTopLevel.DocObject).OfType<GH_ActiveObject>();

        /// <summary>Joins every parameter that was read with source ids to those sources.</summary>
        internal void ResolveSources()
        {
            foreach (var param in _objects.SelectMany(ParamsOf).ToList())
            {
                if (!(param is IGH_PendingSources pending) || pending.PendingSources == null) continue;
                foreach (var source in param.Sources.ToList()) param.RemoveSource(source);
                foreach (Guid id in pending.PendingSources)
                {
                    var source = FindParameter(id);
                    if (source != null) param.AddSource(source);
                }
                pending.PendingSources = null;
            }
        }

        internal static void ExpireDownstream(GH_ActiveObject start)
        {
            var seen = new HashSet<GH_ActiveObject>();
            var stack = new Stack<GH_ActiveObject>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                var obj = stack.Pop();
                if (!seen.Add(obj)) continue;
                obj.Expired = true;
                foreach (var next in Downstream(obj)) stack.Push(next);
            }
        }

        /// <summary>Solves every expired object after its sources, then ends the solution.</summary>
        public void NewSolution(bool expireAll)
        {
            if (expireAll) foreach (var obj in _objects.OfType<GH_ActiveObject>()) obj.Expired = true;
            if (_solving) { _again = true; return; }
            _solving = true;
            try
            {
                for (int round = 0; round < 16; round++)
                {
                    _again = false;
                    var done = new HashSet<IGH_DocumentObject>();
                    foreach (var obj in _objects.ToList()) Solve(obj, done);
                    SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
                    var callbacks = _scheduled.ToList();
                    _scheduled.Clear();
                    foreach (var callback in callbacks) callback(this);
                    if (!_again && callbacks.Count == 0) break;
                }
            }
            finally { _solving = false; }
            DestroyAttributeCache();
            Instances.ActiveCanvas?.Invalidate();
        }

        private void Solve(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> done)
        {
            if (!(obj is GH_ActiveObject active) || !active.Expired || !done.Add(obj)) return;
            IEnumerable<IGH_Param> inputs = obj is IGH_Component component ? component.Params.Input : ParamsOf(obj);
            foreach (var source in inputs.SelectMany(p => p.Sources).ToList())
                Solve(source.Attributes.GetTopLevel.DocObject, done);
            active.ComputeData();
            active.Expired = false;
        }

        /// <summary>Runs the callback and solves again once the current solution, if any, is over.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            // The delay is ignored in this stub: with no solution running it solves at once, and
            // the callback runs after that pass ends, before a further pass. Grasshopper instead
            // waits that many milliseconds and calls the callback just before the scheduled
            // solution starts.
            if (callback != null) _scheduled.Add(callback);
            if (_solving) _again = true;
            else NewSolution(false);
        }

        public void DestroyAttributeCache()
        {
            foreach (var obj in _objects) obj.Attributes.ExpireLayout();
        }

        public bool Write(GH_IWriter writer) => WriteObjects(writer, _objects);

        internal bool WriteObjects(GH_IWriter writer, IEnumerable<IGH_DocumentObject> objects)
        {
            var list = objects.ToList();
            writer.SetInt32("ObjectCount", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                var chunk = writer.CreateChunk("Object", i);
                chunk.SetString("GUID", list[i].ComponentGuid.ToString());
                list[i].Write(chunk.CreateChunk("Container", 0));
            }
            var values = writer.CreateChunk("ValueTable", 0);
            foreach (var pair in ValueTable.Values) values.SetString(pair.Key, pair.Value);
            return true;
        }

        /// <summary>Reads saved objects into this document, with their wires and values.</summary>
        public bool Read(GH_IReader reader)
        {
            int count = 0;
            if (!reader.TryGetInt32("ObjectCount", ref count)) return false;
            var read = new List<IGH_DocumentObject>();
            for (int i = 0; i < count; i++)
            {
                var chunk = reader.FindChunk("Object", i);
                string id = null;
                if (chunk == null || !chunk.TryGetString("GUID", ref id)) continue;
                var obj = Instances.ComponentServer.EmitObject(new Guid(id));
                if (obj == null) continue;
                obj.Read(chunk.FindChunk("Container", 0));
                read.Add(obj);
            }
            if (reader.FindChunk("ValueTable", 0) is GH_Chunk values)
                foreach (var pair in values.Items) ValueTable.SetValue(pair.Key, pair.Value);
            AddObjects(read, false);
            return true;
        }

        /// <summary>Takes objects out of this document without cutting the wires among them.</summary>
        internal List<IGH_DocumentObject> Release()
        {
            var all = _objects.ToList();
            _objects.Clear();
            foreach (GH_DocumentObject obj in all)
            {
                obj.RemovedFromDocument(this);
                obj.Document = null;
            }
            return all;
        }
    }

    /// <summary>Source ids read from a file, waiting for the document to join them.</summary>
    internal interface IGH_PendingSources
    {
        List<Guid> PendingSources { get; set; }
    }

    /// <summary>Writes a chosen set of a document's objects as a document of their own.</summary>
    internal sealed class GH_ObjectSet : GH_ISerializable
    {
        private readonly IEnumerable<IGH_DocumentObject> _objects;
        public GH_ObjectSet(IEnumerable<IGH_DocumentObject> objects) { _objects = objects; }
        public bool Write(GH_IWriter writer) => new GH_Document().WriteObjects(writer, _objects);
        public bool Read(GH_IReader reader) => false;
    }
}

namespace Grasshopper.Kernel.Undo
{
    public interface IGH_UndoAction
    {
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }

    /// <summary>The base of an undoable change.</summary>
    public abstract class GH_UndoAction : IGH_UndoAction
    {
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);
        public void Undo(GH_Document doc) => Internal_Undo(doc);
        public void Redo(GH_Document doc) => Internal_Redo(doc);
    }

    public sealed class GH_UndoRecord
    {
        internal GH_UndoRecord(string name, IGH_UndoAction action) { Name = name; Action = action; }
        public string Name { get; }
        internal IGH_UndoAction Action { get; }
    }

    /// <summary>A document's undo and redo stacks.</summary>
    public class GH_UndoServer
    {
        private readonly GH_Document _document;
        private readonly Stack<GH_UndoRecord> _undo = new Stack<GH_UndoRecord>();
        private readonly Stack<GH_UndoRecord> _redo = new Stack<GH_UndoRecord>();
        internal GH_UndoServer(GH_Document document) { _document = document; }

        public int UndoCount => _undo.Count;

        public Guid PushUndoRecord(string name, IGH_UndoAction action)
        {
            _undo.Push(new GH_UndoRecord(name, action));
            _redo.Clear();
            // The id returned here is a fresh Guid that is stored nowhere, so it cannot be used to
            // find the record again, unlike Grasshopper, where it is the new record's own id.
            return Guid.NewGuid();
        }

        public void Undo() => Move(_undo, _redo, true);
        public void Redo() => Move(_redo, _undo, false);

        private void Move(Stack<GH_UndoRecord> from, Stack<GH_UndoRecord> to, bool undo)
        {
            if (from.Count == 0) return;
            var record = from.Pop();
            if (undo) record.Action.Undo(_document);
            else record.Action.Redo(_document);
            to.Push(record);
            Instances.ActiveCanvas?.Invalidate();
        }
    }

    /// <summary>Shortcuts that record common changes.</summary>
    public class GH_UndoUtil
    {
        private readonly GH_Document _document;
        internal GH_UndoUtil(GH_Document document) { _document = document; }

        public Guid RecordPivotEvent(string name, IEnumerable<IGH_DocumentObject> objects)
            => _document.UndoServer.PushUndoRecord(name, new GH_PivotAction(objects));

        public Guid RecordAddObjectEvent(string name, IEnumerable<IGH_DocumentObject> objects)
            => _document.UndoServer.PushUndoRecord(name, new GH_AddObjectAction(objects));
    }

    /// <summary>An object's whole saved state, swapped back and forth.</summary>
    internal sealed class GH_ObjectStateAction : GH_UndoAction
    {
        private readonly IGH_DocumentObject _object;
        private GH_Chunk _state = new GH_Chunk();
        public GH_ObjectStateAction(IGH_DocumentObject obj) { _object = obj; obj.Write(_state); }

        protected override void Internal_Undo(GH_Document doc) => Swap(doc);
        protected override void Internal_Redo(GH_Document doc) => Swap(doc);

        private void Swap(GH_Document doc)
        {
            var now = new GH_Chunk();
            _object.Write(now);
            _object.Read(_state);
            _state = now;
            doc.ResolveSources();
            _object.Attributes.ExpireLayout();
            _object.ExpireSolution(true);
        }
    }

    internal sealed class GH_PivotAction : GH_UndoAction
    {
        private readonly List<KeyValuePair<IGH_DocumentObject, PointF>> _pivots;
        public GH_PivotAction(IEnumerable<IGH_DocumentObject> objects)
        {
            _pivots = objects.Select(o => new KeyValuePair<IGH_DocumentObject, PointF>(o, o.Attributes.Pivot)).ToList();
        }

        protected override void Internal_Undo(GH_Document doc) => Swap();
        protected override void Internal_Redo(GH_Document doc) => Swap();

        private void Swap()
        {
            for (int i = 0; i < _pivots.Count; i++)
            {
                var obj = _pivots[i].Key;
                var now = obj.Attributes.Pivot;
                obj.Attributes.Pivot = _pivots[i].Value;
                obj.Attributes.ExpireLayout();
                _pivots[i] = new KeyValuePair<IGH_DocumentObject, PointF>(obj, now);
            }
        }
    }

    internal sealed class GH_AddObjectAction : GH_UndoAction
    {
        private readonly List<IGH_DocumentObject> _objects;
        private List<GH_Chunk> _wires;
        public GH_AddObjectAction(IEnumerable<IGH_DocumentObject> objects) { _objects = objects.ToList(); }

        protected override void Internal_Undo(GH_Document doc)
        {
            _wires = _objects.Select(o => { var c = new GH_Chunk(); o.Write(c); return c; }).ToList();
            doc.RemoveObjects(_objects);
            doc.NewSolution(false);
        }

        protected override void Internal_Redo(GH_Document doc)
        {
            for (int i = 0; i < _objects.Count; i++) _objects[i].Read(_wires[i]);
            doc.AddObjects(_objects, false);
            doc.NewSolution(false);
        }
    }
}
