/*
 * Holds the text of the recorder's messages and prompts as constants.
 */
namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The messages the recorder shows.
    /// </summary>
    static class LocalResources
    {
        /// <summary>
        /// The {0} in these messages is filled with a name by string formatting, such as the name
        /// of the file that could not be saved.
        /// </summary>
        internal const string ERROR_FILE_OSRESERVED = "The name \"{0}\" is reserved by the operating system.";
        internal const string ERROR_EDIT_IN_MEMORY = "The file \"{0}\" cannot be changed. The changes are kept in memory only.";
        internal const string ERROR_FOLDER_ACCESS_DENIED = "Cannot save \"{0}\": access to the folder is denied.";
        internal const string ERROR_FILE_READONLY = "The file \"{0}\" is read-only.";
        internal const string MACRO_UNREADABLE = "The macro file cannot be read.";
        internal const string CANNOT_CONTINUE_PLAYBACK = "Playback cannot continue.";
        internal const string PLAYBACK_COMPLETE_MSG = "Macro playback complete.";
        internal const string OPMERROR_PLAYBACK_ERROR = "A property change could not be played back.";
        internal const string COMMAND_PLAYBACK_ERROR = "The command {0} could not be played back.";
        internal const string NAME_ALREADY_EXIST = "A macro of this name already exists.";
        /// <summary>
        /// Text of a yes/no prompt, with No shown as the default answer.
        /// </summary>
        internal const string NAME_OVERWRITE_MSG = "Replace it? [Yes/No] <No>: ";
        internal const string NAME_CONFLICT_COMMAND_MSG = "The name is already the name of a command.";
        internal const string INVALID_CHAR_MSG = "A macro name holds only letters, digits, - and _.";
        internal const string NAME_TOO_LONG_MSG = "The macro name is too long.";
    }
}
