// Stand-in for the Rhino host program (RhinoCommon): a plain in-memory host with only the members
// that the plug-ins and the example host call. It draws nothing and shows no window.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Grasshopper's script interface, looked up by name as Rhino does.</summary>
        public static object GetPlugInObject(string name)
        {
            if (name != "Grasshopper") return null;
            var type = Type.GetType("Grasshopper.Plugin.GH_RhinoScriptInterface, Grasshopper");
            return type?.GetProperty("Instance").GetValue(null);
        }

        /// <summary>Runs the registered command whose English name is the script.</summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo) WriteLine(script);
            var command = Command.Registered.FirstOrDefault(c => c.EnglishName == script.Trim());
            return command != null && command.RunCommand(RhinoDoc.ActiveDoc, RunMode.Scripted) == Result.Success;
        }

        /// <summary>Shuts every loaded plug-in down.</summary>
        public static void Exit()
        {
            foreach (var plugIn in PlugIn.Loaded) plugIn.OnShutdown();
        }
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();
        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
    }
}

namespace Rhino.Collections
{
    public class RhinoList<T> : List<T>
    {
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>Keeps baked points in memory by id.</summary>
    public class ObjectTable
    {
        private readonly Dictionary<Guid, Point3d> _points = new Dictionary<Guid, Point3d>();

        public int Count => _points.Count;

        public RhinoList<Guid> AddPoints(IEnumerable<Point3d> points)
        {
            var ids = new RhinoList<Guid>();
            foreach (var point in points)
            {
                var id = Guid.NewGuid();
                _points.Add(id, point);
                ids.Add(id);
            }
            return ids;
        }

        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => _points.Remove(id));
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Failure }
    public enum RunMode { Scripted }

    public abstract class Command
    {
        internal static readonly List<Command> Registered = new List<Command>();

        protected Command() { Registered.Add(this); }

        public abstract string EnglishName { get; }

        protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions { }
    public class FileReadOptions { }
    public class BinaryArchiveWriter { }
    public class BinaryArchiveReader { }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        internal static readonly List<PlugIn> Loaded = new List<PlugIn>();

        protected PlugIn() { Loaded.Add(this); }

        protected internal virtual bool ShouldCallWriteDocument(FileIO.FileWriteOptions options) => false;
        protected internal virtual void WriteDocument(RhinoDoc doc, FileIO.BinaryArchiveWriter archive, FileIO.FileWriteOptions options) { }
        protected internal virtual void ReadDocument(RhinoDoc doc, FileIO.BinaryArchiveReader archive, FileIO.FileReadOptions options) { }
        protected internal virtual void OnShutdown() { }
    }
}

namespace Rhino.UI
{
    public static class Dialogs
    {
        /// <summary>Prints the message; there is nobody to click a dialog away.</summary>
        public static void ShowMessage(string message, string title) => Console.WriteLine(title + ": " + message);
    }

    /// <summary>Keeps the registered panel types and the ids of the open panels; no window is made.</summary>
    public static class Panels
    {
        public static readonly Dictionary<Guid, Type> Registered = new Dictionary<Guid, Type>();
        private static readonly List<Guid> _open = new List<Guid>();

        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, System.Drawing.Icon icon)
        {
            Registered[panelType.GUID] = panelType;
        }

        public static bool IsPanelVisible(Guid panelId) => _open.Contains(panelId);
        public static Guid[] GetOpenPanelIds() => _open.ToArray();
        public static Guid PanelDockBar(Guid panelId) => Guid.Empty;
        public static void ClosePanel(Guid panelId) => _open.Remove(panelId);
        public static void OpenPanel(Guid panelId) => OpenPanel(Guid.Empty, panelId, true);

        public static void OpenPanel(Guid dockBarId, Guid panelId, bool makeSelectedPanel)
        {
            if (!Registered.ContainsKey(panelId)) throw new InvalidOperationException("Panel not registered: " + panelId);
            _open.Remove(panelId);
            _open.Add(panelId);
        }
    }

    /// <summary>A file dialog with nobody to answer it: it never picks a file.</summary>
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public string FileName { get; set; }
        public bool ShowOpenDialog() => false;
    }
}

namespace RhinoWindows.Controls
{
    /// <summary>Stand-in for the WPF panel host; WPF does not run here, so it shows nothing.</summary>
    public class WpfElementHost
    {
        public WpfElementHost(object content, object dataContext) { }
    }
}
