/*
 * Carries a document event to its handlers: the document data it concerns and which change
 * happened, switched, opened or closing, numbered from one.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// DocumentEventArgs
    /// </summary>
    public class DocumentEventArgs : System.EventArgs
    {
        public enum EventId
        {
            Switched = 1,
            Opened,
            Closing
        }

        public EventId Id;
        public IDocumentData docData;

        public DocumentEventArgs(IDocumentData data, EventId id)
        {
            this.docData = data;
            this.Id = id;
        }
    }
}
