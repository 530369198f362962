using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Records one drawing: while recording it builds a macro from the record events of the
    /// drawing's event sources, and when it stops the macro is saved as a new macro file.
    /// </summary>
    public class Recorder : IRecorder
    {
        DocumentData m_docData;
        MacroProxy m_proxy;
        INode m_current;

        public event RecorderStateChangedEventHandler RecorderStateChanged;

        public Recorder(DocumentData docData)
        {
            m_docData = docData;
        }

        public bool IsRecording
        {
            get { return m_proxy != null; }
        }

        /// <summary>
        /// The macro being recorded.
        /// </summary>
        internal MacroProxy Proxy
        {
            get { return m_proxy; }
        }

        public void StartRecording()
        {
            if (IsRecording)
                return;

            MacroNode macro = new MacroNode();
            m_current = macro;
            m_proxy = new MacroProxy(macro, true);
            IEventSourceManager sources = m_docData.EventSourceManager;
            sources.RecordStart += sources_RecordStart;
            sources.RecordItem += sources_RecordItem;
            sources.RecordEnd += sources_RecordEnd;
            FireRecorderStateChanged();
        }

        public void StopRecording()
        {
            if (!IsRecording)
                return;

            IEventSourceManager sources = m_docData.EventSourceManager;
            sources.RecordStart -= sources_RecordStart;
            sources.RecordItem -= sources_RecordItem;
            sources.RecordEnd -= sources_RecordEnd;
            MacroProxy proxy = m_proxy;
            m_proxy = null;
            m_current = null;
            FireRecorderStateChanged();

            if (proxy.Save(SaveMacroFlag.Create))
            {
                ((MacroManager)RecorderServices.Instance().Macros).ReAddProxy(proxy);
            }
        }

        void FireRecorderStateChanged()
        {
            if (RecorderStateChanged != null)
                RecorderStateChanged(this, new EventArgs());
        }

        // A start opens a level: the nodes that follow go under its node until its end.
        void sources_RecordStart(object sender, RecordEventArgs ea)
        {
            m_current.AddChild(ea.Node);
            m_current = ea.Node;
        }

        void sources_RecordItem(object sender, RecordEventArgs ea)
        {
            if (ea.RemoveNode)
                m_current.RemoveChild(ea.Node);
            else
                m_current.AddChild(ea.Node);
        }

        void sources_RecordEnd(object sender, RecordEventArgs ea)
        {
            if (m_current.Parent != null)
                m_current = m_current.Parent;
        }
    }
}
