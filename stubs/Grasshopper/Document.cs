// Stand-in for the Grasshopper host program: the document, its solver and the script interface
// that Rhino plug-ins use. A definition is a small XML file of this stand-in's own (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly Dictionary<string, IGH_DocumentObject> _ids = new Dictionary<string, IGH_DocumentObject>();

        public List<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();
        public int ObjectCount => Objects.Count;
        public GH_PreviewMode PreviewMode { get; set; } = GH_PreviewMode.Shaded;

        /// <summary>The object that the definition file names by this id.</summary>
        public IGH_DocumentObject FindObject(string id) => _ids.TryGetValue(id, out var found) ? found : null;

        /// <summary>Solves each component once, upstream first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            var solved = new HashSet<GH_Component>();
            foreach (var component in Objects.OfType<GH_Component>()) Solve(component, solved);
        }

        private static void Solve(GH_Component component, HashSet<GH_Component> solved)
        {
            if (!solved.Add(component)) return;
            foreach (var source in component.Params.Input.SelectMany(p => p.Sources)) Solve(source.Owner, solved);
            component.ComputeData();
        }

        /// <summary>
        /// Reads a definition: each component element is created by its ComponentGuid from the loaded
        /// plug-in assemblies; value elements set an input's constants, wire elements connect it.
        /// </summary>
        internal static GH_Document Open(string path)
        {
            var doc = new GH_Document();
            var elements = XDocument.Load(path).Root.Elements("component").ToList();
            var types = new Dictionary<Guid, Type>();
            foreach (var type in PlugInTypes())
            {
                var id = ((IGH_DocumentObject)Activator.CreateInstance(type)).ComponentGuid;
                if (!types.ContainsKey(id)) types.Add(id, type);
            }
            foreach (var element in elements)
            {
                var guid = new Guid((string)element.Attribute("guid"));
                if (!types.TryGetValue(guid, out var type)) throw new InvalidDataException("No loaded plug-in has a component " + guid);
                var component = (IGH_DocumentObject)Activator.CreateInstance(type);
                doc.Objects.Add(component);
                doc._ids[(string)element.Attribute("id") ?? guid.ToString()] = component;
            }
            for (int i = 0; i < elements.Count; i++)
            {
                if (!(doc.Objects[i] is GH_Component component)) continue;
                foreach (var values in elements[i].Elements("value").GroupBy(v => (int)v.Attribute("input")))
                {
                    var constants = component.Params.Input[values.Key].PersistentData;
                    constants.Clear();
                    constants.AddRange(values.Select(v => v.Value));
                }
                foreach (var wire in elements[i].Elements("wire"))
                {
                    var source = (GH_Component)doc.FindObject((string)wire.Attribute("from"));
                    component.Params.Input[(int)wire.Attribute("input")].Sources.Add(source.Params.Output[(int)wire.Attribute("output")]);
                }
            }
            return doc;
        }

        /// <summary>False too for a type that doesn't load here (the Rhino panel's WPF types).</summary>
        private static bool IsDocumentObject(Type type)
        {
            try { return typeof(IGH_DocumentObject).IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }

        private static IEnumerable<Type> PlugInTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == "Grasshopper")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                foreach (var type in types.Where(t => t != null && !t.IsAbstract && IsDocumentObject(t) && t.GetConstructor(Type.EmptyTypes) != null))
                    yield return type;
            }
        }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_Canvas ActiveCanvas { get; } = new GH_Canvas();
        public static GH_DocumentEditor DocumentEditor { get; } = new GH_DocumentEditor();
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public GH_Document Document { get; set; }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>The editor window; nothing is drawn, it only keeps its state.</summary>
    public class GH_DocumentEditor
    {
        public FormWindowState WindowState { get; set; }
    }
}

namespace Grasshopper.Plugin
{
    /// <summary>What Rhino hands out as RhinoApp.GetPlugInObject("Grasshopper").</summary>
    public class GH_RhinoScriptInterface
    {
        private readonly Dictionary<string, GH_Document> _documents = new Dictionary<string, GH_Document>();
        private bool _solverEnabled = true;

        public static GH_RhinoScriptInterface Instance { get; } = new GH_RhinoScriptInterface();

        /// <summary>
        /// Opens a definition, or gives back the document already open at that path, and makes it
        /// the active one; a newly opened document is solved when the solver is enabled.
        /// </summary>
        public bool OpenDocument(string filename)
        {
            var path = Path.GetFullPath(filename);
            if (!_documents.TryGetValue(path, out var doc))
            {
                doc = GH_Document.Open(path);
                _documents.Add(path, doc);
                Instances.ActiveCanvas.Document = doc;
                if (_solverEnabled) doc.NewSolution(true);
            }
            Instances.ActiveCanvas.Document = doc;
            return true;
        }

        public void DisableSolver() => _solverEnabled = false;

        /// <summary>Enabling a disabled solver solves the active document.</summary>
        public void EnableSolver()
        {
            if (_solverEnabled) return;
            _solverEnabled = true;
            Instances.ActiveCanvas.Document?.NewSolution(false);
        }

        public void RunSolver(bool newSolution)
        {
            if (_solverEnabled) Instances.ActiveCanvas.Document?.NewSolution(newSolution);
        }

        public void HideEditor() { }
        public void ShowEditor() { }
    }
}
