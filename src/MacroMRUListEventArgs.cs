/*
 * Event arguments describing a change to a macro MRU list: the macro name, whether it was added,
 * removed or reindexed, and optionally the name it had before. All three values are set once by
 * the constructor and exposed through getter-only properties.
 */
using System;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// MacroMRUListEventArgs
    /// </summary>
    public class MacroMRUListEventArgs : System.EventArgs
    {
        public enum EventId
        {
            Added = 0, 
	        Removed,
	        ReIndexed
        }

        private string m_macroName;
        private EventId m_id;
        private string m_originalMacroName;

        public string MacroName
        {
            get { return m_macroName; }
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
        /// Use this shortcut when there is no earlier name; OriginalMacroName then stays null.
        /// </summary>
        public MacroMRUListEventArgs(string strMacroName, EventId id)
            : this(strMacroName, null, id)
        {
        }

        public MacroMRUListEventArgs(string strMacroName, string strOriginalMacroName, EventId id)
        {
            this.m_macroName = strMacroName;
            this.m_originalMacroName = strOriginalMacroName;
            this.m_id = id;
        }
    }
}
