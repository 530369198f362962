/*
 * Event arguments reporting a change to a MacroProxy: the proxy itself, the kind of change (added,
 * removed, modified, save cancelled or refresh) and an optional earlier macro name. The
 * constructor fixes all three, and handlers read them through getter-only properties.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// MacroProxyModifiedEventArgs
    /// </summary>
    public class MacroProxyModifiedEventArgs : System.EventArgs
    {
        public enum EventId
        {
            Added = 0,
            Removed,
            Modified,
            CancelSave,
            Refresh
        }

        private MacroProxy m_proxy;
        private EventId m_id;
        private string m_originalMacroName;

        public MacroProxy Proxy
        {
            get { return m_proxy; }
        }

        public EventId Id
        {
            get { return m_id; }
        }

        public string OriginalMacroName
        {
            get { return m_originalMacroName; }
        }

        /// <summary>
        /// Shortcut for changes with no earlier name; OriginalMacroName stays null.
        /// </summary>
        public MacroProxyModifiedEventArgs(MacroProxy proxy, EventId id)
            : this(proxy, null, id)
        {
        }

        public MacroProxyModifiedEventArgs(MacroProxy proxy, string strOriginalMacroName, EventId id)
        {
            this.m_proxy = proxy;
            this.m_originalMacroName = strOriginalMacroName;
            this.m_id = id;
        }
    }
}
