namespace Autodesk.AutoCAD.MacroRecorder
{
    static class SelectObjectsNode
    {
        /// <summary>
        /// The host's command that asks for objects to select.
        /// </summary>
        internal const string kAcMrSelect = "SELECT";
    }
}
