using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Sends replayed input to the command that runs in the current drawing.
    /// </summary>
    static class CmdUtil
    {
        internal static void RunCommand(params object[] args)
        {
            Util.curDoc().Editor.Command(args);
        }

        internal static void CancelCommand(INode node)
        {
            Util.curDoc().Editor.Command("\x03");
        }
    }
}
