/*
 * Event arguments naming an INode and what happened to it, from modification and deletion through
 * child changes to invocation and macro completion, with enum values starting at one.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// NodeModifiedEventArgs
    /// </summary>
    public class NodeModifiedEventArgs : System.EventArgs
    {
        public enum EventId
        {
            Modified = 1,
            ToBeDeleted,
            ChildAdded,
            ChildRemoved,
            BeforeInvoked,
            Invoked,
            MacroCompleted,
            SilentInvoke
        }

        public EventId Id;
        public INode Node;

        public NodeModifiedEventArgs(INode node, EventId id)
        {
            this.Node = node;
            this.Id = id;
        }
    }
}
