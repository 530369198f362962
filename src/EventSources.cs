using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The shared base of the event sources: the three record events and the drawing that the
    /// source watches. By default a source lets the events of the others pass unchanged.
    /// </summary>
    public class EventSourceBase : IEventSource
    {
        Document m_doc;
        bool m_enabled = true;

        public event RecordEventHandler RecordStart;
        public event RecordEventHandler RecordItem;
        public event RecordEventHandler RecordEnd;

        public string EventSourceId
        {
            get { return GetType().FullName; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Document Document
        {
            get { return m_doc; }
        }

        public virtual void Initialize(Document doc)
        {
            m_doc = doc;
        }

        public virtual PeekEventStatus PeekEvent(IList<EventData> events)
        {
            return PeekEventStatus.Unchanged;
        }

        protected void FireRecordStart(RecordEventArgs ea)
        {
            if (RecordStart != null)
                RecordStart(this, ea);
        }

        protected void FireRecordItem(RecordEventArgs ea)
        {
            if (RecordItem != null)
                RecordItem(this, ea);
        }

        protected void FireRecordEnd(RecordEventArgs ea)
        {
            if (RecordEnd != null)
                RecordEnd(this, ea);
        }
    }

    /// <summary>
    /// Records a color given at a color prompt, and each selection step with its points.
    /// </summary>
    public class CommandLineEventSource : EventSourceBase
    {
        CommandLineMonitor m_monitor;

        public override void Initialize(Document doc)
        {
            base.Initialize(doc);
            m_monitor = CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc);
            m_monitor.GetInputEnded += monitor_GetInputEnded;
            m_monitor.SelectOperationEnded += monitor_SelectOperationEnded;
        }

        void monitor_GetInputEnded(object sender, GetInputEventArgs ea)
        {
            if (ea.Kind == InputKind.Color)
                FireRecordItem(new RecordEventArgs { Node = new GetColorNode(m_monitor, ea) });
        }

        void monitor_SelectOperationEnded(object sender, SelectOperationEventArgs ea)
        {
            SelectObjectsModeNode node = new SelectObjectsModeNode(m_monitor, ea);
            foreach (Point3d pt in ea.Points)
            {
                node.AddChild(new SelectObjectsPointNode(m_monitor, pt));
            }
            FireRecordItem(new RecordEventArgs { Node = node });
        }
    }

    /// <summary>
    /// Records the text left by the in-place text editor in the current drawing.
    /// </summary>
    public class InPlaceEditEventSource : EventSourceBase
    {
        public override void Initialize(Document doc)
        {
            base.Initialize(doc);
            IPEEventManager.Instance().IPEExited += manager_IPEExited;
        }

        void manager_IPEExited(object sender, IPEEventArgs e)
        {
            if (Application.DocumentManager.MdiActiveDocument != Document)
                return;
            if (e.Entity is MText)
                FireRecordItem(new RecordEventArgs { Node = new InPlaceEditMTextNode(e) });
            else if (e.Entity is DBText)
                FireRecordItem(new RecordEventArgs { Node = new InPlaceEditTextNode(e) });
        }
    }

    // The other built-in sources watch parts of the host whose nodes are not in this project;
    // they record nothing.
    public class OPMObjectFilterEventSource : EventSourceBase { }
    public class PropertyInspectorEventSource : EventSourceBase { }
    public class ModalDialogEventSource : EventSourceBase { }
    public class ViewChangeEventSource : EventSourceBase { }
    public class CommandLineInputEventSource : EventSourceBase { }
    public class ToolPaletteItemEventSource : EventSourceBase { }
    public class SysVarEventSource : EventSourceBase { }
    public class UcsEventSource : EventSourceBase { }
    public class LayoutEventSource : EventSourceBase { }
}
