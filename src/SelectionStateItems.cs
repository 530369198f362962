using System;
using System.Collections.Generic;
using Ai = Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// This class lets objects temporarily disable a state object
    /// Certain state (like sysvar) would need to define a subclass.
    /// </summary>
    public class ExplicitStateDisabler
    {
        private Type m_stateType;
        protected string m_identifier;

        /// <summary>
        /// Constructor   
        /// Note, since our persistant state items don't have constructors, 
        /// we create a type here... the calling object needs to supply a type   
        /// instead of an explicit object or an instance of it.   
        /// </summary>
        public ExplicitStateDisabler(Type stateType)
        {
            Ai.DebugUtil.Assert(stateType != null);
            Ai.DebugUtil.Assert(stateType.GetInterface(typeof(IStateItem).Name) != null);
            m_stateType = stateType;
            m_identifier = m_stateType.ToString();
        }

        public Type Type
        {
            get { return this.m_stateType; }
        }

        public string Identifier
        {
            get { return this.m_identifier; }
        }
    }


    /// <summary>
    /// This is a subclass of an ExplicitStateDisabler that lets us disable
    /// SysVar states
    /// </summary>
    public class SysvarStateDisabler : ExplicitStateDisabler
    {
        private string m_sysvar;

        public SysvarStateDisabler(string sysvar)
            : base(typeof(SysvarState))
        {
            m_sysvar = sysvar;
            m_identifier = sysvar;
        }

        public string Sysvar
        {
            get { return m_sysvar; }
        }
    }

    /// <summary>
    /// This is a stack of states sharing one list of suspended state items. The list empties
    /// whenever the stack becomes empty.
    /// </summary>
    public class StatesStack: Stack<IState>
    {
        List<ExplicitStateDisabler> m_disablers = new List<ExplicitStateDisabler>();

        /// <summary>
        /// This lets state items flag themselves as temporarily unavailable
        /// </summary>
        /// <param name="d">disabler object defining what to suspend</param>
        /// <param name="suspend">whether to suspend or unsuspend</param>
        public void SuspendState(ExplicitStateDisabler d, bool suspend)
        {
            // Find d
            ExplicitStateDisabler foundSuspender = null;
            foreach (ExplicitStateDisabler eSD in m_disablers)
            {
                // Identifiers should be unique, unless we've screwed up elsewhere
                if (String.Compare(eSD.Identifier, d.Identifier, true) == 0)
                {
                    foundSuspender = eSD;
                    break;
                }
            }

            // Block or unblock it
            if (suspend == false)
            {
                // Unsuspending something that is not suspended passes null, which List.Remove
                // ignores.
                m_disablers.Remove(foundSuspender);
            }
            else
            {
                // Suspending the same identifier twice keeps a single entry, so one unsuspend
                // clears it.
                if (foundSuspender == null)
                {
                    m_disablers.Add(d);
                }
            }
        }


        /// <summary>
        /// This lets state items flag themselves as temporarily unavailable
        /// </summary>
        /// <param name="i">state object to suspend</param>
        /// <param name="suspend">whether to suspend or unsuspend</param>
        public void SuspendState(IStateItem i, bool suspend)
        {
            ExplicitStateDisabler eSD = null;

            // Sysvar state is a special case
            if (i.GetType() == typeof(SysvarState))
            {
                // A sysvar is keyed by its name, so different sysvars are suspended independently.
                eSD = new SysvarStateDisabler((i as SysvarState).Sysvar);
            }
            else
            {
                eSD = new ExplicitStateDisabler(i.GetType());
            }

            SuspendState(eSD, suspend);
        }


        /// <summary>
        /// Hooks the item to us so it can ask us what's suspended
        /// </summary>
        public new void Push(IState item)
        {
            (item as State).Stack = this;

            // The stack is set first, so the state can query suspensions as soon as it is on the
            // stack.
            base.Push(item);
        }

        /// <summary>
        /// Clears our suspended list if we empty the stack.   
        /// </summary>
        public new void Pop()
        {
            // Avoid exception of popping empty stack    
            if (Count == 0)
            {
                return;
            }

            // Removes the state's reference to us
            (Peek() as State).Stack = null;

            base.Pop();

            // Clear the list when we empty the stack
            if (Count == 0)
            {
                // Suspensions end together with the outermost state.
                m_disablers.Clear();
            }
        }


        /// <summary>
        /// Sees if our disablers list contains this item
        /// </summary>
        internal bool IsSuspended(IStateItem si)
        {
            // Avoid searching if we can
            if (m_disablers.Count == 0)
            {
                return false;
            }

            Type t = si.GetType();

            foreach (ExplicitStateDisabler eSD in m_disablers)
            {
                // Types match
                if (t == eSD.Type)
                {
                    // Extra checks for sysvars   
                    if (t == typeof(SysvarState))
                    {
                        Ai.DebugUtil.Assert(eSD is SysvarStateDisabler);

                        // Sysvars also have to match (or be case insensitive equal going strings)
                        if (String.Compare((si as SysvarState).Sysvar, 
                            (eSD as SysvarStateDisabler).Sysvar, true) == 0)
                        {
                            return true;
                        }
                    }
                    else
                        return (true);
                }
            }

            // Not in list
            return false;
        }
    }
}
