/*
 * Keeps the session's macros in one dictionary keyed by name and makes each one a host command.
 * HarvestMacros fills the dictionary from the files in the folder named by the MACROPATH system
 * variable. Each registered command calls back through RecorderServices into PlayMacro, which
 * loads the macro on demand and invokes it while the drawing's playback macro is set. Recorder
 * adds newly saved macros through ReAddProxy, and UpdateRegistry writes every known macro under
 * the current user's registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Knows the macros by name (case ignored). Each macro file in the macro folder, a host
    /// setting, is a macro, and each macro is a host command that plays it.
    /// </summary>
    public class MacroManager : IMacroManager
    {
        public enum MacroSearchFlag
        {
            eFromSearchPaths
        }

        public const string MacroFileExt = ".acmr";
        public const string CommandKey = @"Software\AcMr\Commands";
        const string MacroFolderVariable = "MACROPATH";
        const string CommandGroup = "ACMR_MACROS";
        const int MaxNameLength = 31;

        RecorderServices m_services;
        /// <summary>
        /// OrdinalIgnoreCase makes Macro1 and MACRO1 a single entry, so a later proxy with either
        /// spelling replaces the earlier one.
        /// </summary>
        Dictionary<string, MacroProxy> m_macros = new Dictionary<string, MacroProxy>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<MacroMRUListEventArgs> MacroMRUListChanged;
        public event EventHandler<MacroProxyModifiedEventArgs> MacroCollectionModified;

        internal MacroManager(RecorderServices services)
        {
            m_services = services;
        }

        /// <summary>
        /// Read anew at each use, so a change to MACROPATH applies to the next harvest or save
        /// path.
        /// </summary>
        static string MacroFolder
        {
            get { return Convert.ToString(Acad.GetSystemVariable(MacroFolderVariable)); }
        }

        public static string GetDefaultSavePath(string name)
        {
            // With MACROPATH set to macros and the name Macro2, this gives macros\Macro2.acmr.
            return Path.Combine(MacroFolder, name + MacroFileExt);
        }

        public string GenerateDefaultMacroName()
        {
            // Tries Macro1, Macro2 and so on, and returns the first free name; with Macro1 and
            // Macro3 taken it returns Macro2.
            for (int i = 1; ; ++i)
            {
                string name = "Macro" + i;
                if (!HasMacro(name))
                    return name;
            }
        }

        /// <summary>
        /// A macro name must be a valid command name: letters, digits, - and _.
        /// </summary>
        public MacroNameStatus ValidateMacroName(string name)
        {
            // Null and empty names report InvalidCharacters rather than a status of their own.
            if (String.IsNullOrEmpty(name))
                return MacroNameStatus.InvalidCharacters;

            foreach (char c in name)
            {
                if (!Char.IsLetterOrDigit(c) && c != '-' && c != '_')
                    return MacroNameStatus.InvalidCharacters;
            }

            // Length is checked only after the characters, so a 40-character name containing a
            // space reports InvalidCharacters. A name of 31 characters passes and one of 32 gives
            // NameTooLong.
            return name.Length > MaxNameLength ? MacroNameStatus.NameTooLong : MacroNameStatus.OK;
        }

        public bool HasMacro(string name)
        {
            return m_macros.ContainsKey(name);
        }

        internal MacroProxy this[string name]
        {
            // The dictionary indexer throws KeyNotFoundException for a name it does not hold.
            get { return m_macros[name]; }
        }

        /// <summary>
        /// Keys the proxy under its present name only.
        /// </summary>
        public void ReAddProxy(MacroProxy proxy)
        {
            // Walks a copy, because entries are removed from m_macros during the loop. This drops
            // every key that still points at the proxy, such as an old name.
            foreach (KeyValuePair<string, MacroProxy> pair in new List<KeyValuePair<string, MacroProxy>>(m_macros))
            {
                if (pair.Value == proxy)
                    m_macros.Remove(pair.Key);
            }
            // Any other proxy already under this name, ignoring case, is replaced.
            m_macros[proxy.Name] = proxy;
        }

        /// <summary>
        /// A full copy, made by saving and loading the macro.
        /// </summary>
        public IMacroNode CopyMacro(IMacroNode macro)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ((MacroNode)macro).Save(stream);
                // Rewinds the stream so that Load reads from the first byte Save wrote.
                stream.Position = 0;
                return BaseNode.Load(stream) as IMacroNode;
            }
        }

        public void AddToMRUList(string name)
        {
            if (MacroMRUListChanged != null)
                MacroMRUListChanged(this, new MacroMRUListEventArgs(name, MacroMRUListEventArgs.EventId.Added));
        }

        public void FireMacroCollectionModified(object sender, MacroProxyModifiedEventArgs args)
        {
            if (MacroCollectionModified != null)
                MacroCollectionModified(sender, args);
        }

        public static void RegisterMacroAsCommand(string name)
        {
            // The delegate captures name and looks up the manager through RecorderServices when
            // the command runs.
            Utils.AddCommand(CommandGroup, name, name, CommandFlags.Modal,
                delegate { ((MacroManager)RecorderServices.Instance().Macros).PlayMacro(name); });
        }

        public static void UnRegisterMacroAsCommand(string name)
        {
            Utils.RemoveCommand(CommandGroup, name);
        }

        /// <summary>
        /// Each macro file of the macro folder becomes a macro, loaded when it is first played.
        /// </summary>
        public void HarvestMacros(MacroSearchFlag flag)
        {
            // Directory.Exists returns false for an empty path, so an empty MACROPATH harvests
            // nothing.
            if (!Directory.Exists(MacroFolder))
                return;

            // Only .acmr files directly in the folder are taken. A proxy whose name matches an
            // existing key replaces that entry.
            foreach (string file in Directory.GetFiles(MacroFolder, "*" + MacroFileExt))
            {
                MacroProxy proxy = new MacroProxy(new FileInfo(file));
                m_macros[proxy.Name] = proxy;
                RegisterMacroAsCommand(proxy.Name);
            }
        }

        /// <summary>
        /// Writes the name of each macro under CommandKey, so the host knows the macro commands
        /// at its next start.
        /// </summary>
        public void UpdateRegistry()
        {
            // Creates the key if it is missing and closes the handle at once, so the key exists
            // before the proxies write.
            Registry.CurrentUser.CreateSubKey(CommandKey).Close();
            foreach (MacroProxy proxy in m_macros.Values)
            {
                proxy.AddRegCommand();
            }
        }

        void PlayMacro(string name)
        {
            MacroProxy proxy = this[name];
            // A macro that fails to load is not played, and no completion is reported.
            if (!proxy.Load())
                return;

            DocumentData docData = (DocumentData)m_services.GetDocumentData();
            proxy.StartPlayback();
            docData.PlaybackMacroInternal = proxy.Macro;
            // The finally block clears the playback macro and stops playback even when Invoke
            // throws.
            try
            {
                ((IInvokable)proxy.Macro).Invoke();
            }
            finally
            {
                docData.PlaybackMacroInternal = null;
                proxy.StopPlayback();
            }
            // Reached only when Invoke returns normally, and reports completion whatever status
            // Invoke gave.
            m_services.TaskDialogUtilities.PlaybackComplete(true);
        }
    }
}
