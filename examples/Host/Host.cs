// Does the hosts' part and no more, on the stand-ins in stubs/:
//   Host.exe grasshopper DEFINITION [SOLUTIONS]  loads ai_assistants_gh, opens the definition, solves
//                                               it (again SOLUTIONS - 1 times) and prints each
//                                               component's outputs and runtime messages;
//   Host.exe rhino                              loads the Rhino plug-in and its command, runs the
//                                               command ai_assistants, then exits.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Plugin;
using Rhino;

public static class Host
{
    public static int Main(string[] args)
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        if (args.Length >= 2 && args[0] == "grasshopper")
        {
            var plugIn = Assembly.LoadFrom(Path.Combine(folder, "ai_assistants_gh.dll"));
            var info = (GH_AssemblyInfo)Activator.CreateInstance(TypesOf(plugIn).First(t => Is<GH_AssemblyInfo>(t)));
            Console.WriteLine($"Loaded {info.Name} {info.AssemblyVersion}");
            var grasshopper = (GH_RhinoScriptInterface)RhinoApp.GetPlugInObject("Grasshopper");
            grasshopper.OpenDocument(args[1]);
            for (int i = 1; i < (args.Length > 2 ? int.Parse(args[2]) : 1); i++) grasshopper.RunSolver(true);
            foreach (var component in Instances.ActiveCanvas.Document.Objects.OfType<GH_Component>())
            {
                Console.WriteLine(component.Name);
                foreach (var output in component.Params.Output)
                    Console.WriteLine($"  {output.NickName}: " + string.Join(" | ", output.VolatileData.AllData(true)));
                foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                    foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"  {level}: {message}");
            }
            return 0;
        }
        if (args.Length == 1 && args[0] == "rhino")
        {
            var plugIn = Assembly.LoadFrom(Path.Combine(folder, "ai_assistants.dll"));
            var types = TypesOf(plugIn).ToList();
            Activator.CreateInstance(types.First(t => Is<Rhino.PlugIns.PlugIn>(t)));
            foreach (var command in types.Where(t => Is<Rhino.Commands.Command>(t))) Activator.CreateInstance(command);
            bool ran = RhinoApp.RunScript("ai_assistants", true);
            Console.WriteLine("Open panels: " + string.Join(", ", Rhino.UI.Panels.GetOpenPanelIds().Select(id => Rhino.UI.Panels.Registered[id].Name)));
            RhinoApp.Exit();
            return ran ? 0 : 1;
        }
        Console.Error.WriteLine("usage: Host.exe grasshopper DEFINITION [SOLUTIONS] | Host.exe rhino");
        return 2;
    }

    private static bool Is<T>(Type type)
    {
        try { return typeof(T).IsAssignableFrom(type); }
        catch (TypeLoadException) { return false; }
    }

    /// <summary>The types that load here; the panel's WPF types don't under Mono.</summary>
    private static Type[] TypesOf(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
    }
}
