// Stand-in for the CAD host's runtime and window types: the extension-application interface and
// attribute by which the host starts a plug-in, the command flags and callback of its command
// table, and its main window.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [Flags]
    public enum CommandFlags { Modal = 0 }

    public delegate void CommandCallback();
}

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        public IntPtr Handle { get; } = new IntPtr(1);
    }
}
