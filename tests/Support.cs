using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AI.OpenAI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Plugin;
using Rhino;
using Xunit;

// The hosts, the plug-ins' settings and the OpenAI helper are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Writes definitions for the Grasshopper stand-in and opens them as Grasshopper does.</summary>
public static class Gh
{
    public static GH_RhinoScriptInterface Script => (GH_RhinoScriptInterface)RhinoApp.GetPlugInObject("Grasshopper");

    /// <summary>A component element; "N=value" adds a constant to input N, "N&lt;-id:M" wires output M of id.</summary>
    public static string Component<T>(string id, params string[] items) where T : IGH_DocumentObject, new()
    {
        var element = new XElement("component", new XAttribute("guid", new T().ComponentGuid), new XAttribute("id", id));
        foreach (var item in items)
        {
            var wire = Regex.Match(item, @"^(\d+)<-(\w+):(\d+)$");
            if (wire.Success)
                element.Add(new XElement("wire", new XAttribute("input", wire.Groups[1].Value), new XAttribute("from", wire.Groups[2].Value), new XAttribute("output", wire.Groups[3].Value)));
            else
                element.Add(new XElement("value", new XAttribute("input", item.Substring(0, item.IndexOf('='))), item.Substring(item.IndexOf('=') + 1)));
        }
        return element.ToString();
    }

    public static string Write(params string[] components)
    {
        var path = Path.Combine(Path.GetTempPath(), "definition_" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(path, "<definition>" + string.Join("", components) + "</definition>");
        return path;
    }

    /// <summary>Opens a new definition with the solver enabled, so it is solved once.</summary>
    public static GH_Document Open(params string[] components)
    {
        Script.EnableSolver();
        Script.OpenDocument(Write(components));
        return Instances.ActiveCanvas.Document;
    }

    public static void Solve() => Script.RunSolver(true);

    public static T Get<T>(this GH_Document doc, string id) => (T)doc.FindObject(id);

    /// <summary>Replaces the constants of an input, as a user editing the definition would.</summary>
    public static void Set(this GH_Component component, int input, params object[] values)
    {
        component.Params.Input[input].PersistentData.Clear();
        component.Params.Input[input].PersistentData.AddRange(values);
    }

    public static List<string> Out(this GH_Component component, int output) =>
        component.Params.Output[output].VolatileData.AllData(true).Select(g => g.ToString()).ToList();

    public static IList<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
    public static IList<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ai_assistants_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}

/// <summary>The OpenAI stand-in, started once for the test run; the code reaches it through its settings.</summary>
public static class Service
{
    public const string Key = "sk-test-own-key";
    private static readonly int Port = FreePort();
    private static readonly OpenAIStandIn Server = OpenAIStandIn.Start(Port);

    /// <summary>Points OPENAI_BASE_URL at the stand-in and OPENAI_API_KEY_RHINO at the given key.</summary>
    public static void Use(string key = Key, string baseUrl = null)
    {
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", baseUrl ?? $"http://127.0.0.1:{Port}/v1");
        Environment.SetEnvironmentVariable("OPENAI_API_KEY_RHINO", key);
        OpenAIHelper.ClearApiKey();
    }

    /// <summary>An address where nothing listens: a request sent there fails.</summary>
    public static string Nowhere => $"http://127.0.0.1:{FreePort()}/v1";

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
