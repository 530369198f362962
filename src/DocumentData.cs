/*
 * Holds one document's recorder state: the document, a lazily created event source manager and
 * recorder, and the macro set for playback. Construction ties the event source manager to the
 * registered source types and relays the recorder's state changes to the shared services. cleanup
 * undoes this and must run before the object is dropped, or the manager stays subscribed to the
 * services' add and remove events.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class DocumentData : IDocumentData
    {
        RecorderServices m_services;

        /// <summary>
        /// m_doc is assigned before the manager is initialized because initializing creates event
        /// sources and passes each one Doc. The simple names EventSourceManager and MacroRecorder
        /// resolve to this class's properties, so these calls also create the manager and recorder.
        /// </summary>
        internal DocumentData(RecorderServices services, Document doc)
        {
            m_services = services;
            m_doc = doc;
            EventSourceManager.Initialize();
            MacroRecorder.RecorderStateChanged += new RecorderStateChangedEventHandler(MacroRecorder_RecorderStateChanged);
        }

        /// <summary>
        /// Reverses the constructor: detaches the state-change handler, stops recording, clears the
        /// event sources and unsubscribes the manager from the services, then drops the services
        /// reference.
        /// </summary>
        internal void cleanup()
        {
            MacroRecorder.RecorderStateChanged -= new RecorderStateChangedEventHandler(MacroRecorder_RecorderStateChanged);
            m_macroRecorder.StopRecording();
            EventSourceManager.Uninitialize();
            m_services = null;
        }

        /// <summary>
        /// Relays the recorder's state change to the services, with the recorder as sender.
        /// </summary>
        void MacroRecorder_RecorderStateChanged(object senderRecorder, EventArgs ea)
        {
            m_services.FireRecorderStateChanged(senderRecorder);
        }

        #region IDocumentData Members
        IEventSourceManager m_eventSourceManager;
        Recorder m_macroRecorder;
        Document m_doc;
        IMacroNode m_playbackMacro;

        public Document Doc
        {
            get { return m_doc; }
        }

        /// <summary>
        /// Written only inside the assembly; PlaybackMacro exposes the same value read-only.
        /// </summary>
        internal IMacroNode PlaybackMacroInternal
        {
            set { m_playbackMacro = value; }
        }

        public IEventSourceManager EventSourceManager
        {
            get
            {
                if (null == m_eventSourceManager)
                {
                    m_eventSourceManager = new EventSourceManager(this);
                }

                return m_eventSourceManager;
            }
        }

        public IRecorder MacroRecorder
        {
            get
            {
                if (null == m_macroRecorder)
                {
                    m_macroRecorder = new Recorder(this);
                }

                return m_macroRecorder;
            }
        }

        public bool Enabled
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public IMacroNode PlaybackMacro { get { return m_playbackMacro; } }
        #endregion
    }
}
