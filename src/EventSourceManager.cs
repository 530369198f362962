/*
 * Keeps one instance of each registered event source type for a document and merges their
 * recording events into one stream for outside subscribers. The list follows the services'
 * registered types through Initialize and the add and remove notifications. Internal handlers are
 * attached to the sources only while an outside handler exists on RecordStart, RecordItem or
 * RecordEnd. They are attached when the first one arrives and detached when the last one leaves.
 * When a source raises an event, every other source may peek at and change the pending events
 * before they fire.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class EventSourceManager : ListImp<IEventSource>, IEventSourceManager
    {
        /// <summary>
        /// Supplies the document bound to each newly created event source.
        /// </summary>
        private DocumentData m_DocumentData;

        public EventSourceManager(DocumentData docdata) { m_DocumentData = docdata; }

        #region IList<T> Members

        /// <summary>
        /// A source inserted while outside handlers exist is hooked up at once, so it matches the
        /// sources already in the list.
        /// </summary>
        public override void Insert(int index, IEventSource item)
        {
            if (HasExternalHandlers)
            {
                SetupInternalHandler(item, true);
            }
            base.Insert(index, item);
        }

        public override void RemoveAt(int index)
        {
            // The item is read before removal so its internal handlers can still be detached from
            // it.
            IEventSource item = this[index];

            if (HasExternalHandlers)
            {
                SetupInternalHandler(item, false);
            }
            
            base.RemoveAt(index);
        }

        #endregion

        #region Event handling Members

        /// <summary>
        /// An event is dropped without peeking when no outside handler exists for its own kind.
        /// </summary>
        private void item_RecordStart(object sender, RecordEventArgs ea)
        {
            if (m_RecordStart == null)
                return;

            item_RecordPeekEvent(sender, ea, RecordEventType.EventStart);            
        }

        private void item_RecordItem(object sender, RecordEventArgs ea)
        {
            if (m_RecordItem == null)
                return;

            item_RecordPeekEvent(sender, ea, RecordEventType.EventItem);
        }

        private void item_RecordEnd(object sender, RecordEventArgs ea)
        {
            if (m_RecordEnd == null)
                return;

            item_RecordPeekEvent(sender, ea, RecordEventType.EventEnd);
        }

        /// <summary>
        /// Builds a pending list holding the one event, then passes it to every source except the
        /// sender, and each may change it. Example: with sources A, B, C and B raising an item
        /// event, the list [item from B] is peeked by A, then C. If a peeker empties it, nothing
        /// fires; otherwise the remaining entries fire in list order by their own type.
        /// </summary>
        private void item_RecordPeekEvent(object sender, RecordEventArgs ea, RecordEventType eventType)
        {
            IEventSource item_sender = sender as IEventSource;
            if (item_sender == null)
                return;

            List<EventData> listEvents = new List<EventData>();
            listEvents.Add(new EventData(sender, ea, eventType));

            foreach (IEventSource item_source in this)
            {
                // Comparing by EventSourceId skips the sender, and also any other source reporting
                // the same id.
                if (item_source.EventSourceId != item_sender.EventSourceId)
                {
                    item_source.PeekEvent(listEvents);
                    // Returns at once when a peeker empties the list, so later sources are not
                    // asked.
                    if (listEvents.Count == 0)
                        return;
                }
            }

            // We now have a final list of EventData items to be fired
            foreach (EventData item_data in listEvents)
            {
                switch (item_data.EventType)
                {
                    case RecordEventType.EventStart:
                        FireRecordStart(item_data);
                        break;
                    case RecordEventType.EventItem:
                        FireRecordItem(item_data);
                        break;
                    case RecordEventType.EventEnd:
                        FireRecordEnd(item_data);
                        break;
                    default:
                        DebugUtil.Assert(false);
                        break;
                }
            }
        }
        #endregion

        #region IEventSource Members
        // Event Handling Support
        public void Initialize()
        {
            // Subscribes to later registrations before syncing with the current ones.
            IRecorderServices recorder_services = RecorderServices.Instance();
            recorder_services.EventSourceAdded += new EventSourceChangedEventHandler(EventSourceTypes_ItemAdded);
            recorder_services.EventSourceRemoved += new EventSourceChangedEventHandler(EventSourceTypes_ItemRemoved);

            SyncWithEventSourceTypes(recorder_services.EventSourceTypes);
        }

        public void Uninitialize()
        {
            IRecorderServices recorder_services = RecorderServices.Instance();
            recorder_services.EventSourceAdded -= new EventSourceChangedEventHandler(EventSourceTypes_ItemAdded);
            recorder_services.EventSourceRemoved -= new EventSourceChangedEventHandler(EventSourceTypes_ItemRemoved);

            // Clear drops every source, while the outside handlers stored on this manager stay
            // attached.
            Clear();
        }

        /// <summary>
        /// Backing delegates for outside handlers; non-null means at least one subscriber of that
        /// kind.
        /// </summary>
        protected event RecordEventHandler m_RecordStart;
        protected event RecordEventHandler m_RecordEnd;
        protected event RecordEventHandler m_RecordItem;

        // Declaration of RecordStart event handler that forwards the call to derived classes.
        public event RecordEventHandler RecordStart
        {
            add { addExternalEventHandler(ref m_RecordStart, value); }
            remove { removeExternalEventHandler(ref m_RecordStart, value); }
        }

        // Declaration of RecordEnd event handler that forwards the call to derived classes.
        public event RecordEventHandler RecordEnd
        {
            add { addExternalEventHandler(ref m_RecordEnd, value); }
            remove { removeExternalEventHandler(ref m_RecordEnd, value); }
        }

        // Declaration of RecordItem event handler that forwards the call to derived classes.
        public event RecordEventHandler RecordItem
        {
            add { addExternalEventHandler(ref m_RecordItem, value); }
            remove { removeExternalEventHandler(ref m_RecordItem, value); }
        }

        /// <summary>
        /// HasExternalHandlers is read before combining, so internal handlers are attached only on
        /// the change from no outside handlers to some. Example: a first RecordItem subscriber
        /// hooks all three internal handlers on every source; a later RecordEnd subscriber hooks
        /// nothing, which avoids duplicate subscriptions.
        /// </summary>
        protected void addExternalEventHandler(ref RecordEventHandler handlers, RecordEventHandler value)
        {
            bool bHasExternalHandlersBefore = HasExternalHandlers;

            handlers = (RecordEventHandler)Delegate.Combine(handlers, value);

            if ((false == bHasExternalHandlersBefore) && (null != handlers))
            {
                SetupInternalHandlers(true);
            }
        }

        /// <summary>
        /// Detaches the internal handlers only when the last outside handler of all three kinds
        /// goes; removing a handler that was never added changes nothing.
        /// </summary>
        protected void removeExternalEventHandler(ref RecordEventHandler handlers, RecordEventHandler value)
        {
            bool bHasExternalHandlersBefore = HasExternalHandlers;

            handlers = (RecordEventHandler)Delegate.Remove(handlers, value);

            if ((true == bHasExternalHandlersBefore) && (false == HasExternalHandlers))
            {
                SetupInternalHandlers(false);
            }
        }


        protected bool HasExternalHandlers
        {
            get
            {
                return ((null != m_RecordStart) || (null != m_RecordEnd) || (null != m_RecordItem));
            }
        }

        protected void SetupInternalHandlers(bool add)
        {
            foreach (IEventSource item in this)
            {
                SetupInternalHandler(item, add);
            }
        }

        /// <summary>
        /// Attaches or detaches the same three private handlers, so add and remove calls must stay
        /// paired to keep any source from being hooked twice.
        /// </summary>
        protected void SetupInternalHandler(IEventSource item, bool add)
        {
            if (add)
            {
                item.RecordStart += item_RecordStart;
                item.RecordItem += item_RecordItem;
                item.RecordEnd += item_RecordEnd;
            }
            else
            {
                item.RecordStart -= item_RecordStart;
                item.RecordItem -= item_RecordItem;
                item.RecordEnd -= item_RecordEnd;
            }
        }
        
        #region EventData firing functions
        /// <summary>
        /// Checked again because the pending list can hold events of a kind that has no subscriber.
        /// </summary>
        protected virtual void FireRecordStart(EventData eventdata)
        {
            if (null != m_RecordStart)
                m_RecordStart(eventdata.Sender, eventdata.Args);
        }

        protected virtual void FireRecordEnd(EventData eventdata)
        {
            if (null != m_RecordEnd)
                m_RecordEnd(eventdata.Sender, eventdata.Args);
        }

        protected virtual void FireRecordItem(EventData eventdata)
        {
            if (null != m_RecordItem)
                m_RecordItem(eventdata.Sender, eventdata.Args);
        }
        #endregion // EventData firing functions

        /// <summary>
        /// Rebuilds the list in the order of EventSourceTypes, reusing an existing instance whose
        /// runtime type matches and creating the rest through a parameterless constructor. Example:
        /// sources [A, B] and types [B, C] give [B reused, C new], and A is dropped. A created
        /// object that is not an IEventSource is skipped.
        /// </summary>
        public void SyncWithEventSourceTypes(IList<Type> EventSourceTypes)
        {
            Dictionary<Type, IEventSource> ExistingEventSources = new Dictionary<Type, IEventSource>(Count);
            foreach (IEventSource item in this)
            {
                // Keyed by exact runtime type, so a later source of the same type replaces an
                // earlier one in the map.
                ExistingEventSources[item.GetType()] = item;
            }
            
            Clear();
            foreach (Type item in EventSourceTypes)
            {
                if (ExistingEventSources.ContainsKey(item))
                {
                    Add(ExistingEventSources[item]);
                }
                else
                {
                    ConstructorInfo ctor = item.GetConstructor(new Type[] { });
                    IEventSource eventSource = ctor.Invoke(new object[] { }) as IEventSource;
                    if (null != eventSource)
                    {
                        // Each new source is bound to the document before it joins the list.
                        eventSource.Initialize(m_DocumentData.Doc);
                        Add(eventSource);
                    }
                }
            }
            ExistingEventSources.Clear();            
        }
        #endregion

        #region IEventSource Members

        public PeekEventStatus PeekEvent(IList<EventData> events)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Initialize(Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IRecorderServices event handlers

        /// <summary>
        /// Creates and binds one source for the newly registered type and appends it, without
        /// checking the sources already present.
        /// </summary>
        private void EventSourceTypes_ItemAdded(object sender, EventSourceEventArgs e)
        {
            ConstructorInfo ctor = e.EventSourceType.GetConstructor(new Type[] { });
            IEventSource eventSource = ctor.Invoke(new object[] { }) as IEventSource;
            if (null != eventSource)
            {
                eventSource.Initialize(m_DocumentData.Doc);
                Add(eventSource);
            }
        }

        /// <summary>
        /// Removes only the first source whose runtime type equals the removed type exactly, and
        /// RemoveAt detaches its internal handlers if they are attached. The loop breaks right
        /// after the removal, so enumeration does not go on over the changed list.
        /// </summary>
        private void EventSourceTypes_ItemRemoved(object sender, EventSourceEventArgs e)
        {
            int index = 0;
            foreach (IEventSource item in this)
            {
                if (item.GetType() == e.EventSourceType)
                {
                    RemoveAt(index);
                    break;
                }
                ++index;
            }
        }

        #endregion // IRecorderServices event handlers

        #region IEventSource Members

        public string EventSourceId
        {
            get { return this.GetType().FullName; }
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

        #endregion
    }
}
