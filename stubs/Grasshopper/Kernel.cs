// Stand-in for the Grasshopper host program: components, parameters and their data, with only the
// members that the plug-ins and the example host call. Document.cs holds the document and solver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    /// <summary>
    /// Only Warning and Error exist in this stub, so a loop over Enum.GetValues sees two levels;
    /// Grasshopper's enum also has Blank and Remark.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64 }
    public enum GH_PreviewMode { Disabled, Shaded }
    public enum GH_GetterResult { cancel }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => "";
    }

    public interface IGH_DocumentObject
    {
        Guid ComponentGuid { get; }
        string Name { get; }
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>
        /// This stub drops category and subcategory; Grasshopper's constructor stores them as the
        /// object's Category and SubCategory, which place it on the component tabs.
        /// </summary>
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual IEnumerable<string> Keywords => null;
        protected virtual Bitmap Icon => null;
        protected virtual string HelpDescription => Description;
        public virtual void CreateAttributes() { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.level == level).Select(m => m.text).ToList();
        public void ClearRuntimeMessages() => _messages.Clear();
    }

    public interface IGH_Param : IGH_DocumentObject
    {
        string NickName { get; set; }
        string Description { get; set; }
        bool Optional { get; set; }
        GH_Component Owner { get; set; }
        /// <summary>The parameters wired into this one.</summary>
        List<IGH_Param> Sources { get; }
        /// <summary>Constant values, used when nothing is wired in.</summary>
        List<object> PersistentData { get; }
        GH_Structure<IGH_Goo> VolatileData { get; }
        /// <summary>Converts a value to this parameter's type and adds it; false when it can't.</summary>
        bool AddVolatileData(GH_Path path, object data);
    }

    public abstract class GH_Param<T> : GH_DocumentObject, IGH_Param where T : class, IGH_Goo
    {
        protected GH_Param() : base("", "", "", "", "") { }
        protected GH_Param(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }

        public override Guid ComponentGuid => GetType().GUID;
        public bool Optional { get; set; }
        public GH_Component Owner { get; set; }
        public List<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public List<object> PersistentData { get; } = new List<object>();
        public GH_Structure<IGH_Goo> VolatileData { get; } = new GH_Structure<IGH_Goo>();

        protected virtual T PreferredCast(object data) => null;

        protected virtual T InstantiateT() => Activator.CreateInstance<T>();

        public bool AddVolatileData(GH_Path path, object data)
        {
            if (data == null) return true;
            T goo = Cast(data);
            if (goo == null)
            {
                var from = data is IGH_Goo source ? source.TypeName : data.GetType().Name;
                Owner?.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {from} to {typeof(T).Name}");
                return false;
            }
            VolatileData.Append(goo, path);
            return true;
        }

        private T Cast(object data)
        {
            if (data is T same) return same;
            try
            {
                var preferred = PreferredCast(data);
                if (preferred != null) return preferred;
            }
            catch (Exception) { }
            // As in Grasshopper, CastTo is handed a default (null) target of the requested type.
            T target = null;
            if (data is IGH_Goo goo && goo.CastTo(ref target) && target != null) return target;
            target = InstantiateT();
            return target.CastFrom(data is IGH_Goo wrapped ? wrapped.ScriptVariable() : data) ? target : null;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Collects the inputs (wired data, else constants) and solves once. As in Grasshopper, a
        /// non-optional input without data leaves the component unsolved with a warning.
        /// </summary>
        internal void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (var param in Params.Input.Concat(Params.Output)) param.VolatileData.Clear();
            foreach (var param in Params.Input)
            {
                if (param.Sources.Count > 0)
                {
                    foreach (var source in param.Sources)
                        foreach (var path in source.VolatileData.Paths)
                            foreach (var item in source.VolatileData.get_Branch(path)) param.AddVolatileData(path, item);
                }
                else
                {
                    foreach (var constant in param.PersistentData) param.AddVolatileData(new GH_Path(0), constant);
                }
            }
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.IsEmpty);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
                return;
            }
            try
            {
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
        }

        /// <summary>
        /// This stub ignores access. Grasshopper stores it as the parameter's Access, which decides
        /// whether SolveInstance runs once per item, per list or per tree; here ComputeData calls
        /// SolveInstance once whatever the access.
        /// </summary>
        private int Register(List<IGH_Param> list, IGH_Param param, string name, string nickname, string description, GH_ParamAccess access, object defaultValue = null)
        {
            param.Owner = this;
            ((GH_DocumentObject)param).Name = name;
            param.NickName = nickname;
            param.Description = description;
            if (defaultValue != null) param.PersistentData.Add(defaultValue);
            list.Add(param);
            return list.Count - 1;
        }

        public class GH_InputParamManager
        {
            private readonly GH_Component _owner;
            internal GH_InputParamManager(GH_Component owner) { _owner = owner; }

            public IGH_Param this[int index] => _owner.Params.Input[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
                _owner.Register(_owner.Params.Input, parameter, name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_String(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_Boolean(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
                _owner.Register(_owner.Params.Input, new Param_Boolean(), name, nickname, description, access, defaultValue);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_Integer(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
                _owner.Register(_owner.Params.Input, new Param_Integer(), name, nickname, description, access, defaultValue);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_Point(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_GenericObject(), name, nickname, description, access);
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component _owner;
            internal GH_OutputParamManager(GH_Component owner) { _owner = owner; }

            public void RegisterParam(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
                _owner.Register(_owner.Params.Output, parameter, name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access) =>
                RegisterParam(new Param_String(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                _owner.Register(_owner.Params.Output, new Param_String(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                _owner.Register(_owner.Params.Output, new Param_Number(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                _owner.Register(_owner.Params.Output, new Param_GenericObject(), name, nickname, description, access);
        }
    }

    /// <summary>Item access reads the first item, list access all items, tree access the tree.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        public GH_DataAccess(GH_Component component) { _component = component; }

        private IGH_Param In(int index) => _component.Params.Input[index];
        private IGH_Param Out(int index) => _component.Params.Output[index];

        public bool GetData<T>(int index, ref T destination)
        {
            var first = In(index).VolatileData.AllData(true).FirstOrDefault();
            return first != null && TryConvert(first, ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var items = In(index).VolatileData.AllData(true).ToList();
            foreach (var item in items)
            {
                T value = default;
                if (TryConvert(item, ref value)) list.Add(value);
            }
            return items.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var data = In(index).VolatileData;
            foreach (var path in data.Paths) tree.AppendRange(data.get_Branch(path).OfType<T>(), path);
            return !data.IsEmpty;
        }

        /// <summary>
        /// Output always lands on path {0} here; in Grasshopper it goes to the path of the
        /// iteration being solved.
        /// </summary>
        public bool SetData(int index, object data) => Out(index).AddVolatileData(new GH_Path(0), data);

        public bool SetDataList(int index, IEnumerable data)
        {
            var ok = true;
            foreach (var item in data) ok &= Out(index).AddVolatileData(new GH_Path(0), item);
            return ok;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var ok = true;
            foreach (var path in tree.Paths)
                foreach (var item in tree.get_Branch(path)) ok &= Out(index).AddVolatileData(path, item);
            return ok;
        }

        private static bool TryConvert<T>(IGH_Goo goo, ref T target)
        {
            if (goo is T same) { target = same; return true; }
            var raw = goo.ScriptVariable();
            if (raw is T value) { target = value; return true; }
            if (goo.CastTo(ref target)) return true;
            try
            {
                target = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_String : GH_Param<GH_String> { }
    public class Param_Boolean : GH_Param<GH_Boolean> { }
    public class Param_Number : GH_Param<GH_Number> { }
    public class Param_Integer : GH_Param<GH_Integer> { }
    public class Param_Point : GH_Param<GH_Point> { }
    public class Param_Guid : GH_Param<GH_Guid> { }

    /// <summary>Takes any value; one that is not Grasshopper data is wrapped.</summary>
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        protected override IGH_Goo PreferredCast(object data) => data as IGH_Goo ?? new GH_ObjectWrapper(data);
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
    }

    /// <summary>
    /// Grasshopper's GH_Goo&lt;T&gt; leaves IsValid, TypeName, TypeDescription, Duplicate and
    /// ToString abstract. This stub gives them defaults: TypeName is the CLR name of T, so a
    /// GH_Number reports "Double" where Grasshopper's says "Number", and a failed conversion
    /// message reads "from Double".
    /// </summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }
        protected GH_Goo(T value) { Value = value; }

        public virtual T Value { get; set; }
        public virtual bool IsValid => Value != null;
        public virtual string TypeName => typeof(T).Name;
        public virtual string TypeDescription => TypeName;
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public virtual object ScriptVariable() => Value;
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Any value that Convert.ChangeType accepts converts here with the invariant culture, so
        /// the text "2.5" becomes 2.5 and 3.7 becomes the integer 4. In Grasshopper the base
        /// CastFrom returns false, and each data type overrides it with its own rules.
        /// </summary>
        public virtual bool CastFrom(object source)
        {
            if (source is T value) { Value = value; return true; }
            try
            {
                Value = (T)Convert.ChangeType(source, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (Value is Q value) { target = value; return true; }
            return false;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        /// <summary>Takes the text of any value.</summary>
        public override bool CastFrom(object source)
        {
            Value = source is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : source?.ToString();
            return Value != null;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object value) : base(value) { }
    }

    public class GH_Point : GH_Goo<Rhino.Geometry.Point3d>
    {
        /// <summary>Also takes the text "x,y,z".</summary>
        public override bool CastFrom(object source)
        {
            var parts = (source as string)?.Split(',');
            if (parts?.Length != 3) return base.CastFrom(source);
            var xyz = parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            Value = new Rhino.Geometry.Point3d(xyz[0], xyz[1], xyz[2]);
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(params int[] indices) { Indices = indices; }
        public int[] Indices { get; }
        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (hash, i) => hash * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>Branches of items by path, in the order the paths were first used.</summary>
    public class GH_Structure<T> : IGH_Structure
    {
        /// <summary>
        /// Grasshopper's GH_Structure keeps its branches sorted by path. Here the order of first
        /// use holds instead, so if {1} gets data before {0}, Paths and AllData list {1} first.
        /// </summary>
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _paths;
        public bool IsEmpty => _branches.Values.All(b => b.Count == 0);

        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : null;
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
                _paths.Add(path);
            }
            return branch;
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public IEnumerable<T> AllData(bool skipNulls) => _paths.SelectMany(p => _branches[p]).Where(x => !skipNulls || x != null);

        public void Clear()
        {
            _paths.Clear();
            _branches.Clear();
        }
    }
}

namespace Grasshopper
{
    public class DataTree<T> : Kernel.Data.GH_Structure<T>
    {
        public void Add(T data, Kernel.Data.GH_Path path) => Append(data, path);
    }
}
