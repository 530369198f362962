using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Geometry;
using Ai = Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Acap = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using System.Xml.Serialization;
using Autodesk.AutoCAD.EditorInput;


namespace Autodesk.AutoCAD.MacroRecorder
{   
    // =======================================================================   

    /// <summary>
    /// Represents the state contents of a document's state manager
    /// </summary>
    [Serializable()]
    public class State: ListImp<IStateItem>, IState
    {
        // Set via stack or by nodes applying state/restoreState methods   
        // This should be data on us, is it is a serialized node,   
        // but it is not new data... just a synonym   
        StatesStack m_stack;

        /// <summary>
        /// An ordered list of state items that are captured and applied together. Suspension is
        /// checked through the owning stack.
        /// </summary>
        public State()
        {
        }


        protected State(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        internal StatesStack Stack
        {
            set { m_stack = value; }
        }


        public virtual void GetAt (StateFlag flag)
        {
            foreach (IStateItem si in this)
            {
                si.GetAt(flag);
            }
        }

        public virtual void SetAs (StateFlag flag)
        {
            foreach (IStateItem si in this)
            {
                // Skip items that are overriden/suspended   
                if ((m_stack == null) || !m_stack.IsSuspended(si))
                {                
                    // Base call does stack testing   
                    // We can only reach .SetAs through this type, so we don't have   
                    // any of our subclasses to consider   
                    si.SetAs(flag);
                }
            } // foreach

        }


        // During rewrind, remove a specific state item   
        internal void RestoreItem<T>(StateFlag flag)
        {
            // Only the first item of exact type T is restored. Suspension is not checked here.
            foreach (IStateItem si in this)
            {
                // Find the type
                if (si.GetType() == typeof(T))
                {
                    si.SetAs(flag);
                    return;
                }
            }
        }

        // During rewrind, remove a specific state item - needed for sysvar   
        internal void RestoreItem(string var, StateFlag flag)
        {
            // The sysvar name is matched ignoring case, and only the first match is restored.
            foreach (IStateItem si in this)
            {
                // Find the type

                if ((si.GetType() == typeof(SysvarState)) &&
                    (String.Compare(var, (si as SysvarState).Sysvar, true) == 0))
                {
                    si.SetAs(flag);
                    return;
                }
            }
        }


    } // class State

    
    [Serializable()]
    public class ImpliedSelectionSetState : BaseStateItem<SelectionSet>
    {
        public ImpliedSelectionSetState() : base() { }
        public ImpliedSelectionSetState(SelectionSet overrideValue) : base(overrideValue, false) { }
        protected ImpliedSelectionSetState(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override object Get()
        {
            return Util.GetImplied();
        }
    }

    

    [Serializable()]
    public class VersionState: BaseStateItem<Version>
    {
        public VersionState() : base() { }
        protected VersionState(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override object Get()
        {
            return Autodesk.AutoCAD.ApplicationServices.Application.Version;
        }

        /// <summary>
        /// Called when application is changing versions
        /// </summary>
        public override bool HasChanged(StateFlag s1, StateFlag s2)
        {
            // A state compared with itself has not changed.
            if (s1.Equals(s2))
            {
                return false;
            }

            // Get the values at each state flag - by default false   
            Version v1 = null;
            Version v2 = null;
            switch (s1)
            {
                case StateFlag.Recording:
                    v1 = OverrideValue;
                    break;
                case StateFlag.Playback:
                    v1 = OriginalValue;
                    break;
                case StateFlag.Current:
                    v1 = (Version)Get();
                    break;
            }

            switch (s2)
            {
                case StateFlag.Recording:
                    v2 = OverrideValue;
                    break;
                case StateFlag.Playback:
                    v2 = OriginalValue;
                    break;
                case StateFlag.Current:
                    v2 = (Version)Get();
                    break;
            }

            if (v1 == null && v2 == null)
            {
                return false;
            }

            if (v1 == null || v2 == null)
            {
                return true;
            }

            // Only the major version counts. For example, 18.1 against 18.2 is not a change.
            return (v1.Major != v2.Major);
        }
    }

    [Serializable()]
    public class ViewState : BaseStateItem<SerializableSlimView>
    {
        public ViewState() : base() { }
        public ViewState(SerializableSlimView overrideValue) : base(overrideValue, false) { } // bForceDefault ignored
        public ViewState(SerializableSlimView overrideValue, bool bForceDefault) : base(overrideValue, bForceDefault) { }
        protected ViewState(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override object Get()
        {
            if (Util.curDoc() != null)
            {
                return new SerializableSlimView(Util.curDoc().Editor.GetCurrentView());
            }

            return null;
        }

        protected override void Set(object view)
        {
            Document doc = Util.curDoc();
            if (doc == null)
            {
                return;
            }

            // Setting the view is skipped while the editor is dragging.
            if (view != null && view is SerializableSlimView &&  ! (doc.Editor.IsDragging))
            {
                (view as SerializableSlimView).SetToView(doc.Editor.GetCurrentView());
            }
        }
    }

    /// <summary>
    /// This copes with the UCS state... issues with both Get and Set   
    /// </summary>
    /// This is internal to the DLL since it doesn't show the stuff this   
    /// subclass should be exposing   
    [Serializable()]
    class UCSState : BaseStateItem<SerializableMatrix3d>
    {
        public UCSState() : base() { }
        public UCSState(SerializableMatrix3d overrideValue) : base(overrideValue, false) { } // bForceDefault ignored
        /// <summary>
        /// Only the override value is read back during deserialization. The base deserialization
        /// constructor is not used here.
        /// </summary>
        protected UCSState(SerializationInfo info, StreamingContext context) { m_overrideValue = info.GetValue("m_overrideValue", typeof(SerializableMatrix3d)) as SerializableMatrix3d; }

        public override object Get()
        {
            if (Util.curDoc() != null)
            {
                return new SerializableMatrix3d(Util.curDoc().Editor.CurrentUserCoordinateSystem);
            }

            return null;
        }

        protected override void Set(object ucs)
        {
            if (!(ucs is SerializableMatrix3d))
            {
                return;
            }

            if (Util.curDoc() != null)
            {
                // Only invoke the property if value has changed      
                if (!Util.curDoc().Editor.CurrentUserCoordinateSystem.IsEqualTo((ucs as SerializableMatrix3d).Data))
                {
                    Util.curDoc().Editor.CurrentUserCoordinateSystem = (ucs as SerializableMatrix3d).Data;
                }
            }
        }
    }
}
