// Stand-in for the CAD host's internal services: debug checks, the command line's recent lines,
// the command table, and the in-place text editor's event manager. The host is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Internal
{
    /// <summary>Checks of a release build: Assert does nothing, Verify gives back its condition.</summary>
    public static class DebugUtil
    {
        public static void Assert(bool condition) { }
        public static void Assert(bool condition, string message) { }
        public static bool Verify(bool condition) { return condition; }
        public static bool Verify(bool condition, string message) { return condition; }
    }

    public static class Utils
    {
        static readonly Dictionary<string, CommandCallback> s_commands = new Dictionary<string, CommandCallback>(StringComparer.OrdinalIgnoreCase);

        public static List<string> GetLastCommandLines(int lastLines, bool ignoreNull)
        {
            List<string> lines = Application.CommandLineHistory.Where(l => !ignoreNull || l.Length > 0).ToList();
            return lines.Skip(Math.Max(0, lines.Count - lastLines)).ToList();
        }

        public static void AddCommand(string cmdGroupName, string cmdGlobalName, string cmdLocalName, CommandFlags cmdFlags, CommandCallback func)
        {
            s_commands[cmdGlobalName] = func;
        }

        public static void RemoveCommand(string cmdGroupName, string cmdGlobalName)
        {
            s_commands.Remove(cmdGlobalName);
        }

        /// <summary>Host side: the user types a command name; CMDNAMES holds it while it runs.</summary>
        public static bool ExecuteCommand(string name)
        {
            Application.Print("Command: " + name + "\n");
            CommandCallback command;
            if (!s_commands.TryGetValue(name, out command))
            {
                Application.Print("Unknown command \"" + name.ToUpperInvariant() + "\".\n");
                return false;
            }
            Application.SetSystemVariable("CMDNAMES", name.ToUpperInvariant());
            try
            {
                command();
            }
            finally
            {
                Application.SetSystemVariable("CMDNAMES", "");
            }
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.Internal.Reactors
{
    public class IPEEventArgs : EventArgs
    {
        public enum IPEExitStatus { None, Text, MText, TextString, Table, MTextEdited, ExtraTextCreated }

        public IPEEventArgs(Entity entity, IPEExitStatus exitStatus)
        {
            Entity = entity;
            ExitStatus = exitStatus;
        }

        public Entity Entity { get; }
        public IPEExitStatus ExitStatus { get; }
    }

    public class IPEEventManager
    {
        static readonly IPEEventManager s_instance = new IPEEventManager();

        public static IPEEventManager Instance() { return s_instance; }

        /// <summary>Raised when the in-place text editor closes.</summary>
        public event EventHandler<IPEEventArgs> IPEExited;

        /// <summary>Host side: the string and mode that the editor was last given.</summary>
        public string IPEString { get; private set; }
        public int IPEMacroMode { get; private set; }

        public void invokeSetIPEString(string text) { IPEString = text; }
        public void invokeSetIPEMacroMode(int mode) { IPEMacroMode = mode; }

        /// <summary>Host side: the user leaves the in-place text editor.</summary>
        public void FireIPEExited(IPEEventArgs e)
        {
            if (IPEExited != null)
                IPEExited(this, e);
        }
    }
}
