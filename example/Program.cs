// The host's part, and no more: sets the macro folder, opens a drawing, loads AcMr.dll by its
// extension-application attribute, runs each line of standard input as a command and unloads the
// plug-in at the end of input.
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe <macro folder>");
            return 2;
        }

        Application.SetSystemVariable("MACROPATH", Path.GetFullPath(args[0]));
        Application.CommandLineEcho = Console.Out;
        Application.UserInput = Console.In;
        Application.DocumentManager.Add("Drawing1.dwg");

        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcMr.dll"));
        ExtensionApplicationAttribute start = (ExtensionApplicationAttribute)Attribute.GetCustomAttribute(plugin, typeof(ExtensionApplicationAttribute));
        IExtensionApplication app = (IExtensionApplication)Activator.CreateInstance(start.Type);
        app.Initialize();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
                Utils.ExecuteCommand(line.Trim());
        }

        app.Terminate();
        return 0;
    }
}
