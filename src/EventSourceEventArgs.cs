/*
 * Event arguments that carry only a System.Type, which handlers read to learn the type of the
 * event source.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// EventSourceEventArgs
    /// </summary>
    public class EventSourceEventArgs : System.EventArgs
    {
        public System.Type EventSourceType;

        public EventSourceEventArgs(System.Type type)
        {
            this.EventSourceType = type;
        }
    }
}
