/*
 * Mutable event arguments holding an INode and a RemoveNode flag, both as public fields.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// RecordEventArgs
    /// </summary>
    public class RecordEventArgs : EventArgs
    {
        public INode Node;
        public bool RemoveNode;
    }
}
