/*
 * Declares the contracts the recorder is built on: data kept per drawing, event sources, nodes and
 * the services that reach them. IDocumentData ties one drawing to its event source manager, its
 * recorder and the macro being played. The manager is itself an IEventSource, so Recorder
 * subscribes to its three record events just as it would to a single source. Nodes form a tree
 * through INode and replay through IInvokable. BaseNode's InvokeChildren calls each child that
 * implements IInvokable and counts any other child as OK.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public interface IDocumentData
    {
        Document Doc { get; }
        IEventSourceManager EventSourceManager { get; }
        IRecorder MacroRecorder { get; }
        bool Enabled { get; set; }
        IMacroNode PlaybackMacro { get; }
    }

    /// <summary>
    /// Turns what the user does in one drawing into nodes, raised as record events.
    /// </summary>
    public interface IEventSource
    {
        string EventSourceId { get; }
        bool Enabled { get; set; }
        /// <summary>
        /// Sees an event that another source raises; it may change, add to or empty the list.
        /// </summary>
        PeekEventStatus PeekEvent(IList<EventData> events);
        void Initialize(Document doc);
        /// <summary>
        /// Recorder treats RecordStart and RecordEnd as a bracket: nodes raised between them become
        /// children of the start's node. A RecordItem with RemoveNode set takes a node back out of
        /// the current level.
        /// </summary>
        event RecordEventHandler RecordStart;
        event RecordEventHandler RecordItem;
        event RecordEventHandler RecordEnd;
    }

    /// <summary>
    /// Adds, to a single source, the calls that set up and tear down the sources it manages; its
    /// Initialize takes no drawing.
    /// </summary>
    public interface IEventSourceManager : IEventSource
    {
        void Initialize();
        void Uninitialize();
    }

    public interface IRecorder
    {
        event RecorderStateChangedEventHandler RecorderStateChanged;
    }

    public interface IRecorderServices
    {
        event CurrentDocumentChangedEventHandler CurrentDocumentChanged;
        event NodeModifiedEventHandler NodeModified;
        event RecorderStateChangedEventHandler RecorderStateChanged;
        event EventSourceChangedEventHandler EventSourceAdded;
        event EventSourceChangedEventHandler EventSourceRemoved;
        event RecorderFlagsChangedEventHandler RecorderFlagsChanged;

        IDocumentData GetDocumentData();
        IDocumentData GetDocumentData(Document doc);
        IDocumentData GetDocumentData(Document doc, bool findExistingOnly);
        IList<Type> EventSourceTypes { get; }
        IMacroManager Macros { get; }
        RecorderFlags RecorderFlags { get; set; }
        TaskDialogUtil TaskDialogUtilities { get; }
        InvokeStatus HandleError(IErrorHandler errObject, bool bfromOPM);
    }

    public interface IErrorHandler
    {
        ErrorType Severity { get; }
        InvokeStatus HandleIt(bool bfromOPM);
    }

    public interface IMacroManager
    {
    }

    /// <summary>
    /// One recorded step; the steps of a macro form a tree.
    /// </summary>
    public interface INode
    {
        string NodeId { get; }
        /// <summary>
        /// BaseNode sets this in AddChild and clears it in RemoveChild; Recorder follows it back up
        /// one level at each RecordEnd.
        /// </summary>
        INode Parent { get; }
        /// <summary>
        /// BaseNode returns a read-only view, so children change only through AddChild and
        /// RemoveChild.
        /// </summary>
        IList<INode> Children { get; }
        void AddChild(INode child);
        /// <summary>
        /// Returns false, and leaves Parent as it was, when the node is not a child of this one.
        /// </summary>
        bool RemoveChild(INode child);
        bool Visible { get; }
        bool IsEditable { get; }
        string GetValueAsString(bool bForDisplay);
        void SetValue(object newValue);
    }

    public interface IMacroNode : INode
    {
    }

    public interface IInvokable
    {
        /// <summary>
        /// BaseNode runs PreInvokeImp and then InvokeImp. Any status but OK stops the parent's
        /// remaining children.
        /// </summary>
        InvokeStatus Invoke();
    }

    public interface IPausable
    {
        bool CanPause { get; }
        bool Paused { get; set; }
    }

    public interface IInPlaceEditNode
    {
    }

    /// <summary>
    /// Marks a node whose command works on the objects selected before it started.
    /// </summary>
    public interface IPickfirstNode
    {
    }

    public interface IState
    {
        void GetAt(StateFlag flag);
        void SetAs(StateFlag flag);
    }

    public interface IStateItem
    {
        void GetAt(StateFlag flag);
        void SetAs(StateFlag flag);
    }
}
