// Stands in for Grasshopper: the object model of components, parameters and their solving.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_Exposure { hidden = 0, primary = 2, secondary = 4, tertiary = 8 }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParamWireDisplay { @default, faint, hidden }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_LoadingInstruction { Proceed, Abort }

    public interface IGH_DocumentObject
    {
        Guid InstanceGuid { get; set; }
        Guid ComponentGuid { get; }
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; }
        string SubCategory { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        void ExpireSolution(bool recompute);
        void RecordUndoEvent(string name);
        void AppendMenuItems(ToolStripDropDown menu);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        bool Locked { get; set; }
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IEnumerable<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        IGH_Structure VolatileData { get; }
        string TypeName { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void CollectData();
        void ClearData();
        void SetData(IGH_Structure tree);
    }

    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    /// <summary>A message shown in the editor's status bar.</summary>
    public class GH_RuntimeMessage
    {
        public GH_RuntimeMessage(string message, GH_RuntimeMessageLevel level) { Message = message; Level = level; }
        public string Message { get; }
        public GH_RuntimeMessageLevel Level { get; }
    }

    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document document, IEnumerable<IGH_DocumentObject> objects) { Document = document; Objects = objects.ToList(); }
        public GH_Document Document { get; }
        public List<IGH_DocumentObject> Objects { get; }
    }

    /// <summary>Anything that can live in a document.</summary>
    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document Document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public Guid InstanceGuid { get; set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; }
        public string SubCategory { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set { m_attributes = value; }
        }

        public abstract void CreateAttributes();

        internal IGH_Attributes AttributesIfAny => m_attributes;

        public virtual GH_Document OnPingDocument() => Document;
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void ExpireSolution(bool recompute) { }

        /// <summary>Records this object's saved state so that undo puts it back.</summary>
        public void RecordUndoEvent(string name)
            => OnPingDocument()?.UndoServer.PushUndoRecord(name, new GH_ObjectStateAction(this));

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        /// <summary>The whole right-click menu: the name, then what the object adds.</summary>
        public virtual void AppendMenuItems(ToolStripDropDown menu)
        {
            // This stub builds only a disabled nickname item and the object's own additions.
            // Grasshopper's standard menu also has items such as Preview, Enabled and Help.
            menu.Items.Add(new ToolStripMenuItem(NickName) { Enabled = false });
            AppendAdditionalMenuItems(menu);
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("InstanceGuid", InstanceGuid.ToString());
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetSingle("PivotX", Attributes.Pivot.X);
            writer.SetSingle("PivotY", Attributes.Pivot.Y);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            string text = null;
            if (reader.TryGetString("InstanceGuid", ref text)) InstanceGuid = new Guid(text);
            if (reader.TryGetString("Name", ref text)) Name = text;
            if (reader.TryGetString("NickName", ref text)) NickName = text;
            float x = 0, y = 0;
            if (reader.TryGetSingle("PivotX", ref x) && reader.TryGetSingle("PivotY", ref y)) Attributes.Pivot = new PointF(x, y);
            Attributes.ExpireLayout();
            return true;
        }
    }

    /// <summary>An object that takes part in solutions and can carry runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        internal bool Expired = true;

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Locked { get; set; }

        public GH_RuntimeMessageLevel RuntimeMessageLevel
            => _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Key);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
            => _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));

        public IEnumerable<string> RuntimeMessages(GH_RuntimeMessageLevel level)
            => _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        public void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>Marks this object and everything downstream of it as needing a new solution.</summary>
        public override void ExpireSolution(bool recompute)
        {
            GH_Document.ExpireDownstream(this);
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        /// <summary>Works out this object's data during a solution.</summary>
        internal abstract void ComputeData();

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("Locked", Locked);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            bool locked = false;
            if (reader.TryGetBoolean("Locked", ref locked)) Locked = locked;
            return base.Read(reader);
        }
    }

    /// <summary>A parameter: an input or output of a component, or a free-floating one.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamRecipients, IGH_OwnedParam, IGH_PendingSources where T : class, IGH_Goo
    {
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        internal readonly List<IGH_Param> RecipientList = new List<IGH_Param>();
        internal IGH_Component Owner;
        private List<Guid> PendingSources;

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }

        public IList<IGH_Param> Sources => _sources.AsReadOnly();
        public IList<IGH_Param> Recipients => RecipientList.AsReadOnly();
        public int SourceCount => _sources.Count;
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public GH_Structure<T> VolatileData { get; private set; } = new GH_Structure<T>();
        IGH_Structure IGH_Param.VolatileData => VolatileData;
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public virtual string TypeName => typeof(T).Name;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }

        public override GH_Document OnPingDocument() => Owner != null ? Owner.OnPingDocument() : base.OnPingDocument();

        void IGH_ParamRecipients.Add(IGH_Param recipient) { if (!RecipientList.Contains(recipient)) RecipientList.Add(recipient); }
        void IGH_ParamRecipients.Remove(IGH_Param recipient) => RecipientList.Remove(recipient);
        IGH_Component IGH_OwnedParam.Owner { set => Owner = value; }
        List<Guid> IGH_PendingSources.PendingSources { get => PendingSources; set => PendingSources = value; }

        public void AddSource(IGH_Param source)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Add(source);
            (source as IGH_ParamRecipients)?.Add(this);
        }

        public void RemoveSource(IGH_Param source)
        {
            _sources.Remove(source);
            (source as IGH_ParamRecipients)?.Remove(this);
        }

        public override void CreateAttributes()
        {
            m_attributes = new GH_FloatingParamAttributes(this);
        }

        /// <summary>Gathers what the sources hold, or the persistent data where there is no source.</summary>
        public void CollectData()
        {
            VolatileData = new GH_Structure<T>();
            // Items that are not already of type T are dropped by OfType. Grasshopper's parameters
            // try to convert such items instead.
            var from = _sources.Count > 0 ? _sources.Select(s => s.VolatileData) : new IGH_Structure[] { PersistentData };
            foreach (IGH_Structure tree in from)
                foreach (GH_Path path in tree.Paths)
                    VolatileData.AppendRange(tree.get_Branch(path).OfType<T>(), path);
        }

        public void ClearData() => VolatileData = new GH_Structure<T>();

        public void SetData(IGH_Structure tree)
        {
            VolatileData = new GH_Structure<T>();
            if (tree == null) return;
            foreach (GH_Path path in tree.Paths)
                VolatileData.AppendRange(tree.get_Branch(path).OfType<T>(), path);
        }

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData();
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("SourceCount", _sources.Count);
            for (int i = 0; i < _sources.Count; i++) writer.SetString("Source" + i, _sources[i].InstanceGuid.ToString());
            writer.SetInt32("WireDisplay", (int)WireDisplay);
            int n = 0;
            foreach (GH_Path path in PersistentData.Paths)
                foreach (T item in PersistentData.get_Branch(path))
                {
                    writer.SetString("DataPath" + n, path.ToString());
                    writer.SetString("DataType" + n, item.TypeName);
                    writer.SetString("DataValue" + n, item.ToString());
                    n++;
                }
            writer.SetInt32("DataCount", n);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            int count = 0, display = 0;
            if (reader.TryGetInt32("SourceCount", ref count))
            {
                PendingSources = new List<Guid>();
                for (int i = 0; i < count; i++)
                {
                    string id = null;
                    if (reader.TryGetString("Source" + i, ref id)) PendingSources.Add(new Guid(id));
                }
            }
            if (reader.TryGetInt32("WireDisplay", ref display)) WireDisplay = (GH_ParamWireDisplay)display;
            if (reader.TryGetInt32("DataCount", ref count))
            {
                var data = PersistentData;
                foreach (GH_Path path in data.Paths.ToList()) data.get_Branch(path).Clear();
                for (int i = 0; i < count; i++)
                {
                    string path = null, type = null, value = null;
                    reader.TryGetString("DataPath" + i, ref path);
                    reader.TryGetString("DataType" + i, ref type);
                    reader.TryGetString("DataValue" + i, ref value);
                    IGH_Goo goo = type == "Number"
                        ? new GH_Number(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture))
                        : (IGH_Goo)new GH_String(value);
                    if (goo is T item) data.Append(item, GH_Path.Parse(path));
                }
            }
            return base.Read(reader);
        }
    }

    /// <summary>How a parameter learns which parameters read from it.</summary>
    internal interface IGH_ParamRecipients
    {
        void Add(IGH_Param recipient);
        void Remove(IGH_Param recipient);
    }

    /// <summary>The inputs and outputs of one component.</summary>
    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;
        internal GH_ComponentParamServer(GH_Component owner) { _owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public void RegisterInputParam(IGH_Param param, int index) => Register(Input, param, index);
        public void RegisterOutputParam(IGH_Param param, int index) => Register(Output, param, index);

        private void Register(List<IGH_Param> list, IGH_Param param, int index)
        {
            if (param is IGH_OwnedParam owned) owned.Owner = _owner;
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), param);
            (_owner.AttributesIfAny as GH_ComponentAttributes)?.Adopt(param);
        }

        public bool UnregisterInputParameter(IGH_Param param)
        {
            foreach (var source in param.Sources.ToList()) param.RemoveSource(source);
            return Input.Remove(param);
        }

        public void OnParametersChanged() => _owner.Attributes.ExpireLayout();
    }

    /// <summary>How a parameter learns which component it belongs to.</summary>
    internal interface IGH_OwnedParam
    {
        IGH_Component Owner { set; }
    }

    public class GH_InputParamManager
    {
        private readonly GH_Component _owner;
        internal GH_InputParamManager(GH_Component owner) { _owner = owner; }

        public IGH_Param this[int index] => _owner.Params.Input[index];

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            => AddParameter(new Parameters.Param_GenericObject(), name, nickname, description, access);

        public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
            _owner.Params.RegisterInputParam(param, _owner.Params.Input.Count);
            return _owner.Params.Input.Count - 1;
        }
    }

    public class GH_OutputParamManager
    {
        private readonly GH_Component _owner;
        internal GH_OutputParamManager(GH_Component owner) { _owner = owner; }

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
        {
            var param = new Parameters.Param_GenericObject { Name = name, NickName = nickname, Description = description, Access = access };
            _owner.Params.RegisterOutputParam(param, _owner.Params.Output.Count);
            return _owner.Params.Output.Count - 1;
        }
    }

    /// <summary>What a component's solve reads its inputs from and writes its outputs to.</summary>
    public interface IGH_DataAccess
    {
        /// <summary>
        /// Only the tree calls exist in this stub. Grasshopper's IGH_DataAccess also has item and
        /// list calls such as GetData, GetDataList, SetData and SetDataList.
        /// </summary>
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : class, IGH_Goo;
        bool SetDataTree(int index, IGH_Structure tree);
    }

    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        public GH_DataAccess(GH_Component component) { _component = component; }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : class, IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= _component.Params.Input.Count) return false;
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            foreach (GH_Path path in data.Paths) tree.AppendRange(data.get_Branch(path).OfType<T>(), path);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            if (index < 0 || index >= _component.Params.Output.Count) return false;
            _component.Params.Output[index].SetData(tree);
            return true;
        }
    }

    /// <summary>A component: inputs, outputs and a solve between them.</summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager manager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager manager);
        protected abstract void SolveInstance(IGH_DataAccess access);

        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        public override void AppendMenuItems(ToolStripDropDown menu)
        {
            menu.Items.Add(new ToolStripMenuItem(NickName) { Enabled = false });
            if (this is IGH_VariableParameterComponent variable)
            {
                int end = Params.Input.Count;
                Menu_AppendItem(menu, "Add input", (s, e) => Vary(variable, true))
                    .Enabled = variable.CanInsertParameter(GH_ParameterSide.Input, end);
                Menu_AppendItem(menu, "Remove input", (s, e) => Vary(variable, false))
                    .Enabled = end > 0 && variable.CanRemoveParameter(GH_ParameterSide.Input, end - 1);
            }
            AppendAdditionalMenuItems(menu);
        }

        /// <summary>Adds an input at the end, or removes the last one, as one undo step.</summary>
        internal void Vary(IGH_VariableParameterComponent variable, bool add)
        {
            RecordUndoEvent(add ? "Add input" : "Remove input");
            int end = Params.Input.Count;
            if (add) Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, end), end);
            else if (variable.DestroyParameter(GH_ParameterSide.Input, end - 1)) Params.UnregisterInputParameter(Params.Input[end - 1]);
            variable.VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (var output in Params.Output) output.ClearData();
            foreach (var input in Params.Input) input.CollectData();
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.IsEmpty);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + missing.NickName + " failed to collect data");
                return;
            }
            // SolveInstance runs once per solution here, whatever access the inputs have.
            // Grasshopper calls it once per iteration when inputs have item or list access.
            try { SolveInstance(new GH_DataAccess(this)); }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
        }

        public override bool Write(GH_IWriter writer)
        {
            WriteParams(writer, "Input", Params.Input);
            WriteParams(writer, "Output", Params.Output);
            return base.Write(writer);
        }

        private static void WriteParams(GH_IWriter writer, string side, List<IGH_Param> list)
        {
            writer.SetInt32(side + "Count", list.Count);
            for (int i = 0; i < list.Count; i++) list[i].Write(writer.CreateChunk(side, i));
        }

        public override bool Read(GH_IReader reader)
        {
            int count = 0;
            if (reader.TryGetInt32("InputCount", ref count) && this is IGH_VariableParameterComponent variable)
            {
                while (Params.Input.Count < count) Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, Params.Input.Count), Params.Input.Count);
                while (Params.Input.Count > count) Params.UnregisterInputParameter(Params.Input[Params.Input.Count - 1]);
            }
            ReadParams(reader, "Input", Params.Input);
            ReadParams(reader, "Output", Params.Output);
            (this as IGH_VariableParameterComponent)?.VariableParameterMaintenance();
            Params.OnParametersChanged();
            return base.Read(reader);
        }

        private static void ReadParams(GH_IReader reader, string side, List<IGH_Param> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var chunk = reader.FindChunk(side, i);
                if (chunk != null) list[i].Read(chunk);
            }
        }
    }

    /// <summary>The plug-in's description, read when its assembly is loaded.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string AssemblyVersion => null;
    }

    /// <summary>Code a plug-in runs when it is loaded, before its components are offered.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>The canvas fonts.</summary>
    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font StandardBold { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 6.5f);
    }

    public static class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle)
            => Rectangle.FromLTRB((int)Math.Floor(rectangle.Left), (int)Math.Floor(rectangle.Top), (int)Math.Ceiling(rectangle.Right), (int)Math.Ceiling(rectangle.Bottom));
    }

    /// <summary>Makes objects by their component id, as a saved file or a paste names them.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<Guid, Func<IGH_DocumentObject>> _factories = new Dictionary<Guid, Func<IGH_DocumentObject>>();

        public GH_ComponentServer() { AddProxy(() => new Parameters.Param_GenericObject()); }

        /// <summary>
        /// This stub takes a factory and calls it once just to read its ComponentGuid.
        /// Grasshopper's AddProxy takes an IGH_ObjectProxy instead.
        /// </summary>
        public void AddProxy(Func<IGH_DocumentObject> factory) => _factories[factory().ComponentGuid] = factory;

        public IGH_DocumentObject EmitObject(Guid componentGuid)
            => _factories.TryGetValue(componentGuid, out var factory) ? factory() : null;
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A parameter that takes any data.</summary>
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base(string.Empty, string.Empty, "Any data", "Params", "Primitive", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
        public override string TypeName => "Generic Data";
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A coloured frame around a set of objects, drawn behind everything else.</summary>
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { }

        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public override Guid ComponentGuid => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");

        public override void CreateAttributes() { m_attributes = new GH_GroupAttributes(this); }
    }
}
