/*
 * Wraps one macro file and its cached macro tree. It records whether the data came from a macro or
 * a file, and a status of created, loaded, recording or playback. A proxy built from a macro node
 * gets a generated default path. A proxy built from a file stays created until Load or
 * LoadFromFile deserializes a MacroNode root. A successful save sets the status to loaded through
 * the Status setter, which registers the name as a command, adds it to the MRU list and fires an
 * Added event when the old status was recording. Renaming through Name moves the proxy to a new
 * file in the same folder. Failed saves or deletes can set m_bReadOnly, after which TrySaveFile
 * and DeleteFile return at once.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class MacroProxy : IDisposable
    {
        #region Public Defs

        /// <summary>
        /// The source is fixed by the constructor: kFromMacro for a macro node and kFromFile for a
        /// file.
        /// </summary>
        public enum SourceFlag
        {
            kUnknown,
            kFromMacro,
            kFromFile
        }

        /// <summary>
        /// The status moves from eCreated to eLoaded on load, from eRecording to eLoaded on save,
        /// and between eLoaded and ePlayback through StartPlayback and StopPlayback.
        /// </summary>
        public enum StatusFlag
        {
            eCreated,
            eLoaded,
            eRecording,
            ePlayback
        }
        #endregion

        #region Private Members

        private IMacroNode m_macroNode; //< The cached macro data that is active or is active by editting
        private FileInfo m_file;        //< The file that the proxy container is wrapping
        private SourceFlag m_source;    //< The source of the macro data, dependent value
        private StatusFlag m_status;    //< The current status of the proxy, dependent value
        private int m_playbackCount;    //< StartPlayback increments this count.  StopPlayback decrements this count. 
        private bool m_bReadOnly;       //< Status of the file, which can happen if a file is copied from another source.

        #endregion

        #region CTORS

        /// <summary>
        /// No file is written here. The path is only the default save location for a generated
        /// name, and a recording proxy is registered as a command only once a save moves its status
        /// to loaded.
        /// </summary>
        public MacroProxy(IMacroNode macro, bool bForRecording)
        {
            if (macro == null)
                throw new System.ArgumentNullException("Invalid Macro");

            m_file = new FileInfo(MacroManager.GetDefaultSavePath(Manager.GenerateDefaultMacroName()));
            m_status = bForRecording ? StatusFlag.eRecording : StatusFlag.eLoaded;
            m_source = SourceFlag.kFromMacro;
            m_macroNode = macro;
        }

        /// <summary>
        /// The status is eCreated, so StartPlayback is ignored until a load succeeds.
        /// </summary>
        public MacroProxy(FileInfo file)
        {
            m_file = file;
            m_status = StatusFlag.eCreated;
            m_source = SourceFlag.kFromFile;
            m_macroNode = null; // must be loaded via a call to Load()
        }

        #endregion

        #region DTOR
        /// <summary>
        /// This only unregisters the command for the current name. The file and the cached macro
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            MacroManager.UnRegisterMacroAsCommand(Name);
        }
        #endregion

        /// <summary>
        /// The manager comes through an "as" cast, so this is null if the service is not a
        /// MacroManager.
        /// </summary>
        private MacroManager Manager
        {
            get
            {
                return RecorderServices.Instance().Macros as MacroManager;
            }
        }

        /// <summary>
        /// Playback can start only from eLoaded, or nest inside eplayback. Each start adds one to
        /// the count; for example, two starts give a count of 2, the first StopPlayback leaves
        /// ePlayback, and the second returns to eLoaded.
        /// </summary>
        public void StartPlayback()
        {
            if(Status != StatusFlag.eLoaded && Status != StatusFlag.ePlayback)
            {
                return;
            }
            m_playbackCount++;
            // This goes through the Status setter, but the old status is eLoaded or ePlayback, so
            // no registration or event fires.
            Status = StatusFlag.ePlayback;
        }
        public void StopPlayback()
        {
            if (Status != StatusFlag.ePlayback)
            {
                return;
            }

            // Only the stop that brings the count to 0 switches back to eLoaded.
            m_playbackCount--;
            if(m_playbackCount == 0)
            {
                Status = StatusFlag.eLoaded;
            }
        }

        /// <summary>
        /// The manager's name rules are checked first. The name is then mapped to a file in this
        /// proxy's folder. A null directory gives OSReserved, and a folder that does not exist
        /// gives OSFileNotAccessible. The name passes if it equals the current name (ignoring case)
        /// or the manager already knows it. Otherwise only an existing read-only file blocks it.
        /// </summary>
        public MacroNameStatus ValidateMacroName(string name)
        {
            MacroNameStatus status = Manager.ValidateMacroName(name);
            if (MacroNameStatus.OK != status)
            {
                return status;
            }

            string directory = Path.GetDirectoryName(m_file.FullName);
            FileInfo file = new FileInfo(Path.Combine(directory, name + MacroManager.MacroFileExt));

            if (null == file.Directory)
            {
                return MacroNameStatus.OSReserved;
            }

            if (!file.Directory.Exists)
            {
                return MacroNameStatus.OSFileNotAccessible;
            }

            if (0 == String.Compare(Name, name, true) || Manager.HasMacro(name))
            {//ok && mapped to this file
                return MacroNameStatus.OK;
            }

            //now we have a name thats not mapped to this file but is a valid path
            if (file.Exists && file.IsReadOnly)
            {
                return MacroNameStatus.OSFileNotAccessible;
            }

            return MacroNameStatus.OK;
        }

        public String Name
        {
            get
            {
                // The name is derived from the file path each time, so changing PathName renames
                // the macro as seen by callers.
                return GetBaseName(m_file);
            }
            // The steps run in this order: validate, build the new path, delete the old file to
            // the recycle bin, unregister the old command, switch m_file, re-add the proxy to the
            // manager, register the new command unless recording, and fire a Refresh event.
            internal set
            {
                if (!DebugUtil.Verify(null != value && !String.IsNullOrEmpty(value)))
                    return;

                string oldVal = Name;
                // The comparison ignores case, so renaming "Foo" to "FOO" returns before any file
                // or registration change.
                if (0 == String.Compare(oldVal, value, true))
                {
                    return;
                }

                // Unlike ValidateMacroName, only the manager's rules are checked here, and a
                // failure throws instead of returning a status.
                if (MacroNameStatus.OK != Manager.ValidateMacroName(value))
                {
                    throw new System.ArgumentException("Invalid Macro Name.", "Name");
                }

                string directory = Path.GetDirectoryName(m_file.FullName);
                FileInfo file = new FileInfo(Path.Combine(directory, value + MacroManager.MacroFileExt));

                //delete the original regardless of what happens here
                if (m_file.Exists && !m_file.IsReadOnly)
                {
                    DeleteFile(m_file.FullName, true); //lost control of this proxy
                }

                if (null != oldVal)
                {
                    MacroManager.UnRegisterMacroAsCommand(oldVal);
                }

                m_file = file;
                // m_file is already switched at this call, so Name returns the new name while the
                // manager re-adds the proxy.
                Manager.ReAddProxy(this);

                // A proxy that is still recording is registered later, when a save moves its
                // status from eRecording to eLoaded.
                if (StatusFlag.eRecording != m_status)
                {
                    MacroManager.RegisterMacroAsCommand(value);
                }

                MacroProxyModifiedEventArgs args = new MacroProxyModifiedEventArgs(this, MacroProxyModifiedEventArgs.EventId.Refresh);
                Manager.FireMacroCollectionModified(Manager, args);
            }
        }

        public static string GetBaseName(FileInfo info)
        {
            // The name is cut at the last dot, so "a.b.ext" gives "a.b"; a file name with no dot
            // makes Substring throw because LastIndexOf returns -1.
            return info.Name.Substring(0, info.Name.LastIndexOf('.'));
        }

        public IMacroNode Macro
        {
            get
            {
                return m_macroNode;
            }
            // The setter is ignored during playback and when the same reference is passed in.
            // Otherwise it stores what Manager.CopyMacro returns rather than the value itself.
            set
            {
                if (!DebugUtil.Verify(m_status != StatusFlag.ePlayback))
                    return;

                if (value != m_macroNode)
                {
                    //make a full copy so we have a clean object graph
                    m_macroNode = Manager.CopyMacro(value);
                }
            }
        }

        public string PathName
        {
            get
            {
                DebugUtil.Assert(!String.IsNullOrEmpty(m_file.FullName));
                return m_file.FullName;
            }
            // This only replaces the FileInfo. It does not rename, register or fire events the way
            // the Name setter does.
            set
            {
                m_file = new FileInfo(value);
            }
        }


        /// <summary>
        /// In the shown code this flag is only ever set to true: by ValidateFile and TrySaveFile in
        /// Edit mode, and by DeleteFile when a file is read-only or its deletion fails.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_bReadOnly;
            }
        }

        public SourceFlag Source
        {
            get
            {
                return m_source;
            }
        }

        public StatusFlag Status
        {
            get
            {
                return m_status;
            }
            // Only a move from eRecording to eLoaded has side effects: command registration, an
            // MRU entry and an Added event.
            private set
            {
                StatusFlag old = m_status;
                m_status = value;
                
                if (old == StatusFlag.eRecording)
                {
                    if (value == StatusFlag.eLoaded)
                    {
                        MacroManager.RegisterMacroAsCommand(Name);
                        Manager.AddToMRUList(Name);
                        MacroProxyModifiedEventArgs args = new MacroProxyModifiedEventArgs(this,
                            MacroProxyModifiedEventArgs.EventId.Added);
                        Manager.FireMacroCollectionModified(Manager, args);
                    }
                }
                
            }
        }

        //implementation
        internal bool Save(SaveMacroFlag saveFlag)
        {
            // This saves to the current path with the given flag.
            return SaveToFile(PathName, saveFlag);
        }

        /// <summary>
        /// PathName is updated only after the write succeeds, and the status then becomes eLoaded
        /// through the setter. A failed save leaves both the path and the status unchanged.
        /// </summary>
        internal bool SaveToFile(string fileName, SaveMacroFlag saveFlag)
        {
            if (!TrySaveFile(fileName, saveFlag))
                return false;

            PathName = fileName;
            Status = StatusFlag.eLoaded;
            return true;
        }

        /// <summary>
        /// This shows a dialog and returns false for a null directory, a folder that does not
        /// exist, an existing file when creating, or an existing read-only file. In Edit mode, the
        /// missing folder and read-only cases also set m_bReadOnly.
        /// </summary>
        private bool ValidateFile(string fileName, SaveMacroFlag saveFlag)
        {
            FileInfo info = new FileInfo(fileName);
            string message = "";
            if (null == info.Directory)
            {
                message = String.Format(LocalResources.ERROR_FILE_OSRESERVED, info.Name);
                RecorderServices.Instance().TaskDialogUtilities
                    .Error(true, message);
                return false;
            }

            //path doesn't exist
            if (!info.Directory.Exists)
            {
                if (saveFlag == SaveMacroFlag.Edit)
                {
                    message = String.Format(LocalResources.ERROR_EDIT_IN_MEMORY, info.FullName);
                    m_bReadOnly = true;
                }
                else
                {
                    message = String.Format(LocalResources.ERROR_FOLDER_ACCESS_DENIED, info.FullName);
                }
                RecorderServices.Instance().TaskDialogUtilities
                    .Error(true, message);
                return false;
            }

            // With the Create flag, an existing file always fails. Other flags may overwrite it if
            // it is not read-only.
            if (info.Exists)
            {
                if (SaveMacroFlag.Create == saveFlag)
                {
                    RecorderServices.Instance().TaskDialogUtilities
                        .FileNameAlreadyExists(true, null, info.Name, info.FullName);
                    return false;
                }

                // The attribute mask isolates the read-only bit, so other attributes such as
                // hidden or archive do not matter.
                if (FileAttributes.ReadOnly == (info.Attributes & FileAttributes.ReadOnly))
                {
                    if (saveFlag == SaveMacroFlag.Edit)
                    {
                        message = String.Format(LocalResources.ERROR_EDIT_IN_MEMORY, info.FullName);

                        m_bReadOnly = true;
                    }
                    else
                    {
                        message = String.Format(LocalResources.ERROR_FILE_READONLY, info.Name);
                    }
                    RecorderServices.Instance().TaskDialogUtilities
                        .Error(true, message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This returns false when the proxy is read-only, the file name is null, no macro is
        /// cached, or the macro is not a MacroNode. The last case returns false without any dialog.
        /// </summary>
        private bool TrySaveFile(string fileName, SaveMacroFlag saveFlag)
        {
            if (m_bReadOnly)
                return false;

            if (!DebugUtil.Verify(null != fileName))
                return false;

            if (!DebugUtil.Verify(null != m_macroNode))
                return false;

            if (m_macroNode is MacroNode)
            {
                if(!ValidateFile(fileName, saveFlag))
                    return false;

                string message = "";
                FileStream stream = null;
                FileInfo info = null;
                try
                {
                    // FileMode.Create truncates an existing file, which is why ValidateFile
                    // rejects existing files for Create before this line.
                    stream = new FileStream(fileName, FileMode.Create);
                    MacroNode macroNode = m_macroNode as MacroNode;
                    macroNode.Save(stream);
                }
                catch (UnauthorizedAccessException)
                {
                    if (saveFlag == SaveMacroFlag.Edit)
                    {
                        message = String.Format(LocalResources.ERROR_EDIT_IN_MEMORY, fileName);
                        
                        m_bReadOnly = true;
                    }
                    else
                    {
                        message = String.Format(LocalResources.ERROR_FOLDER_ACCESS_DENIED, fileName);
                    }
                    RecorderServices.Instance().TaskDialogUtilities
                        .Error(true, message);
                    return false;
                }
                catch (ArgumentException)
                {
                    // An ArgumentException from the FileStream constructor is reported with the
                    // OS-reserved message for the file name.
                    DebugUtil.Assert(saveFlag == SaveMacroFlag.Create);
                    info = new FileInfo(fileName);
                    message = String.Format(LocalResources.ERROR_FILE_OSRESERVED, info.Name);
                    RecorderServices.Instance().TaskDialogUtilities
                        .Error(true, message);
                    return false;
                }
                catch (System.IO.IOException ex)
                {
                    DebugUtil.Assert(false, ex.Message);
                    return false;
                }
                catch(System.Security.SecurityException ex)
                {
                    DebugUtil.Assert(false, ex.Message);
                    return false;
                }
                catch(System.Runtime.Serialization.SerializationException ex)
                {
                    DebugUtil.Assert(false, ex.Message);
                    // A serialization failure can leave a partly written file, so the stream is
                    // closed and the file deleted permanently. The finally block closes the stream
                    // again, which FileStream allows.
                    stream.Close();
                    DeleteFile(fileName, false);
                    return false;
                }
                finally
                {
                    if (null != stream)
                    {
                        stream.Close();
                    }
                }

                return true;
            }
            return false;
        }


        internal void Delete(bool recycle)
        {
            // The current path is deleted, to the recycle bin when recycle is true.
            DeleteFile(PathName, recycle);
        }

        /// <summary>
        /// This returns silently when the proxy is already read-only or the file does not exist. A
        /// read-only file sets the flag and shows a dialog instead of being deleted, and any
        /// exception during deletion also sets the flag.
        /// </summary>
        internal void DeleteFile(string pathName, bool recycle)
        {
            if (m_bReadOnly)
                return;

            if (!File.Exists(pathName))
                return;

            FileAttributes attributes = File.GetAttributes(pathName);
            if (FileAttributes.ReadOnly == (attributes & FileAttributes.ReadOnly))
            {
                m_bReadOnly = true;

                string message = String.Format(LocalResources.ERROR_EDIT_IN_MEMORY, pathName);
                RecorderServices.Instance().TaskDialogUtilities
                     .Error(true, message);
                return;
            }

            try
            {
                if (recycle)
                {
                    // This uses the Visual Basic file system helper, which can send the file to
                    // the recycle bin and shows only error dialogs.
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(pathName,
                        Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                        Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    
                }
                else
                {
                    File.Delete(pathName);
                }
            }
            catch(Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                {
                    String message = String.Format(LocalResources.ERROR_EDIT_IN_MEMORY, pathName);
                    RecorderServices.Instance().TaskDialogUtilities
                        .Error(true, message);
                }
                else
                {
                    DebugUtil.Assert(false, ex.Message);                    
                }
                m_bReadOnly = true;
            }
        }

        ///Pulls the macro data from the file, and caches it.
        internal bool Load()
        {
            // A loaded proxy returns true without rereading the file. From the eCreated,
            // eRecording or ePlayback status, the file is read again.
            if (Status == StatusFlag.eLoaded)
            {
                DebugUtil.Assert(Macro != null);
                return true;
            }

            return LoadFromFile(PathName);
        }

        /// <summary>
        /// m_macroNode is cleared first, so any failure, including a root that is not a MacroNode,
        /// leaves Macro null and returns false.
        /// </summary>
        internal bool LoadFromFile(string fileName)
        {
            m_macroNode = null;
            FileStream stream = null;
            bool bRet = false;
            Exception exception = null;
            try
            {
                if(!File.Exists(fileName))
                {
                    // FileNotFoundException derives from IOException, so it is caught by the
                    // IOException handler below and stored in exception.
                    throw new FileNotFoundException();
                }
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                INode rootNode = BaseNode.Load(stream);
                // A root of another type is not loaded, and the macro stays null.
                if (DebugUtil.Verify(rootNode is MacroNode))
                {
                    m_macroNode = rootNode as IMacroNode;
                    bRet = true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                exception = e;
            }
            catch (System.Security.SecurityException e)
            {
                exception = e;
            }
            catch (IOException e)
            {
                exception = e;
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                exception = e;
            }
            catch (System.Reflection.TargetInvocationException e) //due to reflection in the loading code
            {
                exception = e;
            }
            finally
            {
                if (null != stream)
                {
                    stream.Close();
                }
                // Errors are reported in the finally block after the stream is closed. Unreadable
                // data and a missing file show MACRO_UNREADABLE, and other exceptions only assert.
                if (null != exception) // pop up error message when exception happened
                {
                    try
                    {
                        // Dialogs are suppressed while a WPF layout update is in progress, and
                        // other errors are then not asserted either.
                        bool showNonCriticalErrors = !RecorderServices.Instance().TaskDialogUtilities.DuringWPFLayoutUpdating;
                        if (exception is System.Runtime.Serialization.SerializationException)
                        {
                            RecorderServices.Instance().TaskDialogUtilities
                                .Error(showNonCriticalErrors, LocalResources.MACRO_UNREADABLE);
                        }
                        else if (exception is FileNotFoundException)
                        {
                            RecorderServices.Instance().TaskDialogUtilities
                                .Error(showNonCriticalErrors, LocalResources.MACRO_UNREADABLE);
                        }
                        else if (showNonCriticalErrors)
                        {
                            DebugUtil.Assert(false, exception.Message);
                        }
                    }
                    catch (System.Exception)
                    {
                        // if the auto-detect failed, simply disable pop up error message
                    }
                }
            }
            if (bRet)
            {
                DebugUtil.Assert(Macro != null);
                // The field is set directly, bypassing the Status setter, so loading never
                // registers the command or fires an event.
                m_status = StatusFlag.eLoaded;    
            }
            return bRet;
        }

        /// <summary>
        /// This writes a value named after the macro, with the macro name as its data, under the
        /// command key in HKEY_CURRENT_USER. If the key cannot be opened, OpenSubKey returns null
        /// and nothing is written.
        /// </summary>
        internal void AddRegCommand()
        {
            string regKey = MacroManager.CommandKey;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey, true))
            {
                if (key != null)
                {
                    key.SetValue(Name, Name);
                }
            }
        }

        internal void RemoveRegCommand()
        {
            string regKey = MacroManager.CommandKey;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey, true))
            {
                if (key != null)
                {
                    // DeleteValue(name) throws when the value does not exist, so the value is
                    // deleted only after GetValue confirms it is present.
                    if (null != key.GetValue(Name))
                    {
                        key.DeleteValue(Name);
                    }
                }
            }
        }
    }
}
