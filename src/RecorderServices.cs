/*
 * Acts as a process-wide singleton that tracks per-document data, the registered event source
 * types, the macro manager and the recorder flags, and relays changes through its public events.
 * Instance() creates the object and then runs Initialize, which registers eleven event source
 * types, hooks the document manager's create, switch and destroy events, builds the task dialog
 * helper and macro manager, enables all flags and harvests macros from the search paths. The
 * document handlers keep the m_docs map in step and raise CurrentDocumentChanged with Opened,
 * Switched or Closing. CleanUp unhooks the handlers and writes macro changes to the registry.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;
using AcAp = Autodesk.AutoCAD.ApplicationServices;
using Ar = Autodesk.AutoCAD.Runtime;
using Ai = Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Clients reach this class through Instance(), because the constructor is private.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public class RecorderServices : IRecorderServices
    {
        /// <summary>
        /// Set by Instance() on its first call and not reset anywhere in this class.
        /// </summary>
        private static RecorderServices m_this;

        // Event handlers
        #region EventHandlers

        /// <summary>
        /// CurrentDocumentChanged event
        /// </summary>        
        public event CurrentDocumentChangedEventHandler CurrentDocumentChanged;

        /// <summary>
        /// NodeModified event
        /// </summary>        
        public event NodeModifiedEventHandler NodeModified;

        /// <summary>
        /// RecorderStateChanged event
        /// </summary>        
        public event RecorderStateChangedEventHandler RecorderStateChanged;

        /// <summary>
        /// EventSourceAdded event
        /// </summary>        
        public event EventSourceChangedEventHandler EventSourceAdded;

        /// <summary>
        /// EventSourceRemoved event
        /// </summary>        
        public event EventSourceChangedEventHandler EventSourceRemoved;

        /// <summary>
        /// RecorderFlagsChanged event
        /// </summary>
        public event RecorderFlagsChangedEventHandler RecorderFlagsChanged;
        #endregion

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "return")]
        private RecorderServices()
        {
            // Debug check that the constructor runs once, as Instance() intends.
            Ai.DebugUtil.Assert(m_this == null);
        }


        // General private data
        private Dictionary<AcAp.Document, DocumentData> m_docs = new Dictionary<AcAp.Document, DocumentData>();
        /// <summary>
        /// Created in Initialize with a reference back to this object, so it exists only after
        /// Instance() has returned.
        /// </summary>
        private MacroManager    m_macros;
        /// <summary>
        /// Starts as EnableAll; the RecorderFlags setter replaces it and raises
        /// RecorderFlagsChanged.
        /// </summary>
        private RecorderFlags   m_flags;
        /// <summary>
        /// Shared helper exposed through TaskDialogUtilities and created once in Initialize.
        /// </summary>
        private TaskDialogUtil  m_taskDialogUtil;

        /// <summary>
        /// List that raises ItemAdded and ItemRemoved; the handlers below turn these into
        /// EventSourceAdded and EventSourceRemoved.
        /// </summary>
        ListWithEvents<Type> m_eventSourceTypes = new ListWithEvents<Type>();


        /// <summary>
        /// Runs once from Instance(), after m_this is assigned. The list handlers are attached
        /// before the Adds, so the default types go through the same notification path as any type
        /// added later through EventSourceTypes.
        /// </summary>
        private void Initialize()
        {
            // Initialize the eventSourceTypes list
            m_eventSourceTypes.ItemAdded += new CollectionEventHandler<Type>(m_eventSourceTypes_ItemAdded);
            // Attached before the Adds below, so each default registration already passes through
            // m_eventSourceTypes_ItemAdded.
            m_eventSourceTypes.ItemRemoved += new CollectionEventHandler<Type>(m_eventSourceTypes_ItemRemoved);

            // Each Add raises ItemAdded, and that reaches FireEventSourceAdded.
            m_eventSourceTypes.Add(typeof(CommandLineEventSource));
            m_eventSourceTypes.Add(typeof(OPMObjectFilterEventSource));
            m_eventSourceTypes.Add(typeof(PropertyInspectorEventSource));
            m_eventSourceTypes.Add(typeof(ModalDialogEventSource));
            m_eventSourceTypes.Add(typeof(InPlaceEditEventSource));
            m_eventSourceTypes.Add(typeof(ViewChangeEventSource));
            m_eventSourceTypes.Add(typeof(CommandLineInputEventSource));
            m_eventSourceTypes.Add(typeof(ToolPaletteItemEventSource));
            m_eventSourceTypes.Add(typeof(SysVarEventSource));
            m_eventSourceTypes.Add(typeof(UcsEventSource));
            m_eventSourceTypes.Add(typeof(LayoutEventSource));

            // Hook to document events
            AcAp.DocumentCollection docMgr = Acad.DocumentManager;
            // From here on, each document switch creates or looks up that document's DocumentData
            // and raises Switched.
            docMgr.DocumentBecameCurrent += new AcAp.DocumentCollectionEventHandler(documentBecameCurrent);
            docMgr.DocumentCreated += new AcAp.DocumentCollectionEventHandler(documentCreated);
            // The macro manager is built after these hooks and harvests from the search paths
            // before Initialize returns.
            docMgr.DocumentToBeDestroyed += new AcAp.DocumentCollectionEventHandler(documentToBeDestroyed);
            
            // Create the task dialog utility
            m_taskDialogUtil = new TaskDialogUtil();
            
            // Create an instance of MacroManager
            m_macros = new MacroManager(this);
            
            // Turn the recorder on/off
            m_flags = RecorderFlags.EnableAll;

            // Harvest the path
            m_macros.HarvestMacros(MacroManager.MacroSearchFlag.eFromSearchPaths);
        }

        /// <summary>
        /// Reverses Initialize. Removing a newly created delegate works because C# delegate removal
        /// matches on target and method, not on the delegate instance. The macro registry update
        /// runs last.
        /// </summary>
        internal void CleanUp()
        {
            // Disconnect from events
            m_eventSourceTypes.ItemAdded -= new CollectionEventHandler<Type>(m_eventSourceTypes_ItemAdded);
            // After this, changes to EventSourceTypes no longer raise EventSourceAdded or
            // EventSourceRemoved.
            m_eventSourceTypes.ItemRemoved -= new CollectionEventHandler<Type>(m_eventSourceTypes_ItemRemoved);

            // Hook to document events
            AcAp.DocumentCollection docMgr = Acad.DocumentManager;
            // Detaches the same handler methods that Initialize attached.
            docMgr.DocumentBecameCurrent -= new AcAp.DocumentCollectionEventHandler(documentBecameCurrent);
            docMgr.DocumentCreated -= new AcAp.DocumentCollectionEventHandler(documentCreated);
            docMgr.DocumentToBeDestroyed -= new AcAp.DocumentCollectionEventHandler(documentToBeDestroyed);
            
            // update the registry with changes 
            m_macros.UpdateRegistry();
        }


        /// <summary>
        /// Resolves the newly current document to its DocumentData, creating and storing an entry
        /// if the document is unknown, then raises Switched. A null document is ignored.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void documentBecameCurrent(object sender, AcAp.DocumentCollectionEventArgs e)
        {
            // The new document is null when no document becomes current, and then nothing is
            // fired.
            AcAp.Document newDoc = e.Document;

            if (newDoc != null)
            {
                DocumentData newDD = null;

                // Do we already know about this document?
                if (m_docs.ContainsKey(newDoc))
                {
                    newDD = m_docs[newDoc];
                }
                else
                {
                    // If not, create one
                    newDD = new DocumentData(this, newDoc);
                    m_docs.Add(newDoc, newDD);
                }
                
                // If the debug check fails, the method returns without raising Switched.
                if (!Ai.DebugUtil.Verify(null != newDD))
                {
                    return;
                }

                // Notify the services that a document has changed
                FireCurrentDocumentChanged(this, new DocumentEventArgs(newDD, 
                    DocumentEventArgs.EventId.Switched));
            }
        }

        /// Handle doc creation notifications.
        /// This is typically fired before documentBecameCurrent         
        private void documentCreated(object sender, AcAp.DocumentCollectionEventArgs e)
        {
            // Raises Opened only for documents not yet in m_docs. If documentBecameCurrent or
            // GetDocumentData has already created the entry, no Opened notification is sent.
            AcAp.Document doc = e.Document;
            // The ContainsKey guard also stops Dictionary.Add from throwing on a duplicate key.
            if (doc != null && !m_docs.ContainsKey(doc))
            {
                DocumentData docData = new DocumentData(this, doc);
                m_docs.Add(doc, docData);

                // Send document open notification
                FireCurrentDocumentChanged(this, new DocumentEventArgs(docData, 
                    DocumentEventArgs.EventId.Opened));
            }
        }


        // Handle doc destruction notificiations.  
        // This is fired just before "The doc is really, really gone now!"
        private void documentToBeDestroyed(object sender, AcAp.DocumentCollectionEventArgs e)
        {
            // Takes the document out of m_docs before raising Closing, then calls cleanup on its
            // data once the handlers have run.
            AcAp.Document doc = e.Document;
            // Documents this class never tracked produce no Closing notification.
            if (doc != null && m_docs.ContainsKey(doc))
            {
                DocumentData docData = m_docs[doc];
                m_docs.Remove(doc);

                // Send document close notification
                if (docData != null)
                {
                    FireCurrentDocumentChanged(this, new DocumentEventArgs(docData, 
                        DocumentEventArgs.EventId.Closing));
                }
                    
                // Cleanup comes after the Closing event, so handlers still see intact data.
                docData.cleanup();
            }
        }
        

        /// <summary>
        /// Relays additions to the type list as EventSourceAdded, with this object as sender.
        /// </summary>
        private void m_eventSourceTypes_ItemAdded(object sender, CollectionEventArgs<Type> ea)
        {
            FireEventSourceAdded(this,new EventSourceEventArgs(ea.Item));
        }

        /// <summary>
        /// Relays removals from the type list as EventSourceRemoved.
        /// </summary>
        private void m_eventSourceTypes_ItemRemoved(object sender, CollectionEventArgs<Type> ea)
        {
            FireEventSourceRemoved(this, new EventSourceEventArgs(ea.Item));
        }

        // Use this to access AcMrServices
        public static IRecorderServices Instance()
        {
            // m_this is assigned before Initialize runs, so any nested Instance() call made during
            // Initialize returns this same object instead of building a second one.
            if (m_this == null)
            {
                m_this = new RecorderServices();
                m_this.Initialize();
            }

            return (RecorderServices.m_this);
        }



        #region Fire RecorderServices events 
        /// <summary>
        /// Each Fire method checks for subscribers before invoking. This one passes this as sender
        /// and ignores the sender argument.
        /// </summary>
        internal virtual void FireCurrentDocumentChanged(object sender,
            DocumentEventArgs ea)
        {
            if (this.CurrentDocumentChanged != null)
            {
                this.CurrentDocumentChanged(this, ea);
            }
        }

        /// <summary>
        /// Unlike FireCurrentDocumentChanged, this one forwards the caller's sender unchanged.
        /// </summary>
        internal virtual void FireNodeModified(object  sender, NodeModifiedEventArgs ea)
        {
            if (this.NodeModified != null)
            {
                NodeModified(sender, ea);
            }
        }

        /// <summary>
        /// The recorder object becomes the event sender, and the arguments are an empty EventArgs.
        /// </summary>
        internal virtual void FireRecorderStateChanged(object recorder)
        {
            if (this.RecorderStateChanged != null)
            {
                EventArgs ea = new EventArgs();
                this.RecorderStateChanged(recorder, ea);
            }
        }

        internal virtual void FireEventSourceAdded(object sender, EventSourceEventArgs ea)
        {
            if (this.EventSourceAdded != null)
            {
                this.EventSourceAdded(sender, ea);
            }
        }

        internal virtual void FireEventSourceRemoved(object sender, EventSourceEventArgs ea)
        {
            if (this.EventSourceRemoved != null)
            {
                this.EventSourceRemoved(sender, ea);
            }
        }

        /// <summary>
        /// Passes this as sender and ignores the sender argument.
        /// </summary>
        internal virtual void FireRecorderFlagsChanged(object sender, EventArgs ea)
        {
            if (this.RecorderFlagsChanged != null)
            {
                this.RecorderFlagsChanged(this, ea);
            }
        }
        #endregion


        /// <summary>
        /// Returns null when there is no current document. Otherwise it finds or creates that
        /// document's entry.
        /// </summary>
        public IDocumentData GetDocumentData()
        {
            AcAp.Document doc = Util.curDoc();

            if (doc == null)
            {
                return null;
            }

            return GetDocumentData(doc, false);
        }

        public IDocumentData GetDocumentData(AcAp.Document doc)
        {
            return GetDocumentData(doc, false);            
        }

        /// <summary>
        /// With findExistingOnly true this is a pure lookup. With false, an unknown document gets a
        /// new DocumentData stored in m_docs.
        /// </summary>
        public IDocumentData GetDocumentData(AcAp.Document doc, bool findExistingOnly)
        {
            // A null document fails the debug check and yields null.
            if (!Ai.DebugUtil.Verify(doc != null))
            {
                return null;
            }

            DocumentData docData = null;
            if (!m_docs.TryGetValue(doc, out docData))
            {
                if (findExistingOnly)
                {
                    return null;
                }

                // Entries created here raise no Opened event, and documentCreated skips such
                // documents later.
                m_docs[doc] = docData = new DocumentData(this, doc);
            }

            return docData;
        }

        /// <summary>
        /// Returns the live list, so adding or removing through it raises EventSourceAdded or
        /// EventSourceRemoved.
        /// </summary>
        public IList<Type> EventSourceTypes
        {
            get { return (this.m_eventSourceTypes); }
        }

        public IMacroManager Macros
        {
            get { return (this.m_macros); }
        }


        /// <summary>
        /// The setter raises RecorderFlagsChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public RecorderFlags RecorderFlags
        {
            get
            {
                return this.m_flags;
            }
            set
            {
                this.m_flags = value;

                // Tell the world that somebody changed something
                this.FireRecorderFlagsChanged(this, new EventArgs());
            }
        }


        public TaskDialogUtil TaskDialogUtilities
        {
            get { return (this.m_taskDialogUtil); }
        }

        /// <summary>
        /// A null error object and a Fatal severity both return Cancel without handling. Any other
        /// severity is passed to the error object's HandleIt, along with the flag saying whether
        /// the call came from OPM.
        /// </summary>
        public InvokeStatus HandleError(IErrorHandler errObject, bool bfromOPM)
        {

            // Can't do anything without error   
            if (errObject == null)
            {
                return InvokeStatus.Cancel;
            }

            // Is the error fatal or not   
            if (errObject.Severity == ErrorType.Fatal)
            {
                // We can't do anything about fatal errors here   
                // Let the next handler deal with it   
                return InvokeStatus.Cancel;
            }

            // Non-fatal errors, let error object handle the problem   
            return errObject.HandleIt(bfromOPM);
        }

    } // class RecorderServices
} // namespace
