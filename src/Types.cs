/*
 * Declares the enums, delegates and event-argument class that the recorder's types share.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public enum RecordEventType
    {
        EventStart,
        EventItem,
        EventEnd
    }

    public enum PeekEventStatus
    {
        Unchanged,
        Changed
    }

    /// <summary>
    /// OK and Success are one value: the node may run, or ran.
    /// </summary>
    public enum InvokeStatus
    {
        /// <summary>
        /// Success is the same value as OK, so a check for OK also accepts Success; the values
        /// after it are 1, 2 and 3.
        /// </summary>
        OK = 0,
        Success = OK,
        Cancel,
        Continue,
        Interact
    }

    public enum ErrorType
    {
        Fatal,
        UserCorrectable,
        Skippable
    }

    /// <summary>
    /// EnableAll is the only flag, with the value 1.
    /// </summary>
    [Flags]
    public enum RecorderFlags
    {
        EnableAll = 1
    }

    public enum MacroNameStatus
    {
        OK,
        InvalidCharacters,
        NameTooLong,
        OSReserved,
        OSFileNotAccessible
    }

    public enum SaveMacroFlag
    {
        Create,
        Edit
    }

    public enum StateFlag
    {
        Recording,
        Playback,
        /// <summary>
        /// Current stands for the live value in the host rather than a stored one, as BaseStateItem
        /// reads it.
        /// </summary>
        Current
    }

    public delegate void RecordEventHandler(object sender, RecordEventArgs ea);
    public delegate void EventSourceChangedEventHandler(object sender, EventSourceEventArgs ea);
    public delegate void CurrentDocumentChangedEventHandler(object sender, DocumentEventArgs ea);
    public delegate void NodeModifiedEventHandler(object sender, NodeModifiedEventArgs ea);
    public delegate void RecorderStateChangedEventHandler(object sender, EventArgs ea);
    public delegate void RecorderFlagsChangedEventHandler(object sender, EventArgs ea);
    public delegate void CollectionEventHandler<T>(object sender, CollectionEventArgs<T> ea);

    public class CollectionEventArgs<T> : EventArgs
    {
        public CollectionEventArgs(T item)
        {
            Item = item;
        }

        /// <summary>
        /// Set only by the constructor, so a handler cannot swap the item of an event.
        /// </summary>
        public T Item { get; private set; }
    }
}
