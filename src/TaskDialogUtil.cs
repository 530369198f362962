/*
 * Shows the action recorder's task dialogs or their command-line fallbacks, and turns each user
 * choice into a typed enum result. Public methods load a dialog definition with
 * TaskDialog.CreateFromFile, sometimes with named values, and pass it to the private Show, which
 * picks an owner window and flags that a dialog is open. Some methods gate the dialog through
 * CheckShowDialog, which also weighs scripts, the EXPERT system variable and WPF layout updates;
 * others test only the caller's flag. A skipped dialog yields a fixed default result, or a message
 * or prompt on the active document's command line.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The two flags are instance state, so code that reads IsDisplayMacroTaskDialog or sets
    /// DuringWPFLayoutUpdating must share the same TaskDialogUtil instance to see the same values.
    /// </summary>
    public class TaskDialogUtil
    {
        //  Represent the return of task dialogs that support multiple buttons
        public enum InconsistencyChoice
        {
            /// <summary>
            /// The integer from Show is cast straight to these enums, so each member's value must
            /// equal what the loaded dialog returns for that choice; the custom choices use 1001
            /// and up.
            /// </summary>
            UseCurrentSettings = 1001,
            StopPlayback = 1002
        }

        public enum InputRequestChoice
        {
            ProvideInput = 1001,
            UseDefaultValue = 1002,
            StopPlayback = 1003
        }

        public enum InsertUserInputRequestChoice
        {
            AskForUserInput = 1001,
            UseRecordedValue = 1002
        }

        public enum NameAlreadyExistsChoice
        {
            /// <summary>
            /// Cancel is 2, the same number as MessageBoxResult.Cancel, so a standard cancel result
            /// lands on this member without remapping.
            /// </summary>
            Replace = 1001,
            Cancel = 2,
        }

        public enum NoObjectsSelectedChoice
        {
            SelectAndContinue = 1001,
            ContinueWithoutSelect = 1002,
            StopPlayback = 1003
        }

        public enum PlaybackErrorChoice
        {
            ContinuePlayback = 1001,
            StopPlayback = 1002
        }

        public enum UserMessageChoice
        {
            /// <summary>
            /// These reuse the MessageBoxResult numbers (Yes is 6, No is 7) rather than the
            /// 1001-style custom values.
            /// </summary>
            Yes = MessageBoxResult.Yes,
            No = MessageBoxResult.No
        }

        public enum YesNoCancelResult
        {
            /// <summary>
            /// Not a dialog result: PromptForYesNo returns these for its command-line keyword
            /// prompt, and NameAlreadyExists maps them onto its own choice.
            /// </summary>
            Yes = 0,
            No = 1,
            Cancel = 2
        }

        public enum CommandNotRecordedOnDYNMODEChoice
        {
            TurnOffDYNMODE = 1001,
            ContinueNoRecording = 1002
        }

        public enum ConfirmDeletionOfActionMacroChoice
        {
            DeleteFile = 1001,
            /// <summary>
            /// Cancel takes MessageBoxResult.Cancel, which is 2, so a standard cancel from either
            /// deletion dialog maps straight onto Cancel.
            /// </summary>
            Cancel = MessageBoxResult.Cancel
        }

        public enum ConfirmDeletionOfItemChoice
        {
            Delete = 1001,
            Cancel = MessageBoxResult.Cancel
        }

        /// <summary>
        /// Show raises this while a dialog is open and afterwards restores whatever value it found,
        /// rather than forcing false.
        /// </summary>
        bool m_bDisplayingMacroTaskDialog;//set this to true before ShowDialog() and false after ShowDialog()
        /// <summary>
        /// Within this class only CheckShowDialog reads it; while it is true, each dialog gated by
        /// that check is skipped and its caller gets a default.
        /// </summary>
        bool m_bDuringWPFLayoutUpdating;//set this to true before Action Recorder dialog is displayed and false after is closed.

        //
        // Internal properties that tell us if we are already displaying a message. 
        //
        public bool IsDisplayMacroTaskDialog
        {
            get
            {
                return m_bDisplayingMacroTaskDialog;
            }
            // The public setter lets outside code flag a dialog as well; Show's restore step later
            // returns the flag to whatever value was set before it opened.
            set
            {
                m_bDisplayingMacroTaskDialog = value;
            }
        }

        //
        // Internal properties that tell us if we are doing WPF control layout updatinging (ActionRecorderTracker::layoutUpdated)
        // If it's true, don't show any dialog
        // 
        public bool DuringWPFLayoutUpdating
        {
            get
            {
                return m_bDuringWPFLayoutUpdating;
            }
            // The caller owns this flag; if it is left true, every CheckShowDialog-gated method
            // keeps returning defaults or writing to the command line.
            set
            {
                m_bDuringWPFLayoutUpdating = value;
            }
        }

        #region Helper tools
        //
        // Get the main window handle
        //
        private static IntPtr GetAcadMainWindowHandle()
        {
                // Fallback owner used when no WPF window can supply a handle.
                return Application.MainWindow.Handle;
        }

        /// <summary>
        /// Resolves an owner handle, shows the dialog under it and returns the dialog's raw integer
        /// result, which each caller casts to its own enum.
        /// </summary>
        private int Show(TaskDialog taskDlg, Window window)
        {
            //
            // Show the dialog. Use the parameterized Show to pass an Owner handle (otherwise
            // AutoCAD will be the Owner!!!)
            //
            IntPtr hOwner = IntPtr.Zero;
            //
            // Use the handle of the window passed in, if any
            //
            if (window != null)
            {
                // PresentationSource.FromVisual gives null for a window that is not yet connected
                // to a presentation source, so the handle stays zero and the fallback below
                // applies.
                var source = (HwndSource)PresentationSource.FromVisual(window);
                if (source != null)
                    hOwner = source.Handle;
            }

            if (hOwner == IntPtr.Zero)
            {
                //
                // Either the window was not passed or the source wasn't initialized yet. 
                // Use the AutoCAD handle in any case
                //
                hOwner = GetAcadMainWindowHandle();
            }

            //
            // Show the dialog, flagging that a task dialog is being displayed
            // and restoring the previous flag afterwards.
            //
            bool bWasDisplaying = IsDisplayMacroTaskDialog;
            // Saving the old value keeps nested use consistent: if a dialog is already flagged,
            // the flag is still true after this inner one closes.
            IsDisplayMacroTaskDialog = true;
            try
            {
                return taskDlg.Show(hOwner);
            }
            finally
            {
                // Runs even when Show throws, so the flag never stays stuck at true.
                IsDisplayMacroTaskDialog = bWasDisplaying;
            }
        }

        /// <summary>
        /// With no window, Show always falls back to the AutoCAD main window as owner.
        /// </summary>
        private int Show(TaskDialog taskDlg)//Show the preset task dialog
        {
            return Show(taskDlg, null);
        }

        /// <summary>
        /// Allows a dialog only when the caller suggests it, no script is running, EXPERT is below
        /// 2 and no WPF layout update is in progress. Example: with bSuggest true and EXPERT at 2,
        /// the result is false, so the caller takes its default path.
        /// </summary>
        private bool CheckShowDialog(bool bSuggest)
        {
            return bSuggest && !Util.IsScriptActive && (Convert.ToInt32(Application.GetSystemVariable("EXPERT")) < 2) && !m_bDuringWPFLayoutUpdating;
        }
        #endregion

        #region showDialog
        /// <summary>
        /// InsertUserInputRequest: display task dialog if showDialog is true
        /// </summary>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        public InsertUserInputRequestChoice InsertUserInputRequest(bool showDialog)
        {
            if (CheckShowDialog(showDialog))
            {
                // The definition is loaded fresh from AcadTaskDialogs.Source() by its identifier;
                // the null argument means no named values are substituted.
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderInsertUserInputRequest, null);

                InsertUserInputRequestChoice result = (InsertUserInputRequestChoice)Show(taskDialog);
                // Any integer other than the two custom results is normalized to AskForUserInput,
                // the same answer as when the dialog is suppressed.
                switch (result)
                {
                    case InsertUserInputRequestChoice.AskForUserInput:
                        break;
                    case InsertUserInputRequestChoice.UseRecordedValue:
                        break;
                    default:
                        result = InsertUserInputRequestChoice.AskForUserInput;
                        break;
                }
                return result;
            }
            //
            // If no dialog should be shown, just return default "AskForUserInput"
            //
            return InsertUserInputRequestChoice.AskForUserInput;
        }

        /// <summary>
        /// PlaybackComplete
        /// </summary>
        /// <param name="showDialog"></param>
        public void PlaybackComplete(bool showDialog)
        {
            // The completion text goes to the command line whether or not a dialog follows;
            // WriteMessage adds one more newline, so the text ends with two.
            WriteMessage(LocalResources.PLAYBACK_COMPLETE_MSG + "\n");
            //
            // We still need to display the dialog
            //
            if (CheckShowDialog(showDialog))
            {
                // The result is discarded, because the method only informs the user.
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderPlaybackComplete, null);
                Show(taskDialog);
            }
        }

        /// <summary>
        /// InputRequest
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="commandName"></param>
        /// <returns></returns>
        public InputRequestChoice InputRequest(bool showDialog, string commandName)
        {
            //
            // If no dialog should be shown, just return default "ProvideInput"
            //
            if (!CheckShowDialog(showDialog))
            {
                // This return comes before the null check, so a null commandName is accepted
                // whenever no dialog will be shown.
                return InputRequestChoice.ProvideInput;
            }

            // DebugUtil.Verify reports a failed check; when it returns false,
            // ArgumentNullException stops the call before a dialog is built.
            if (!DebugUtil.Verify(commandName != null, "Invalid command name."))
                throw new ArgumentNullException("commandName", "Null or empty name parameter.");

            var args = new Dictionary<string, string>();
            // The definition receives the command name under the key CommandName.
            args.Add("CommandName", commandName);
            var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderInputRequest, args);
            InputRequestChoice result = (InputRequestChoice)Show(taskDialog);
            // All three custom choices pass through; anything else becomes ProvideInput, matching
            // the suppressed default.
            switch (result)
            {
                case InputRequestChoice.ProvideInput:
                    break;
                case InputRequestChoice.UseDefaultValue:
                    break;
                case InputRequestChoice.StopPlayback:
                    break;
                default:
                    result = InputRequestChoice.ProvideInput;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Inconsistency
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="nameList"></param>
        /// <returns></returns>
        public InconsistencyChoice Inconsistency(bool showDialog, List<string> nameList)
        {
            //
            // If no dialog should be shown, just return default "UseCurrentSettings"
            //
            if (!CheckShowDialog(showDialog))
            {
                return InconsistencyChoice.UseCurrentSettings;
            }

            var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderInconsistency, null);
            //
            // Add related system variables name to the description
            //
            string strNameList = "";
            // Joins the names with a comma and a space, so {"A","B"} becomes "A, B". The separator
            // test looks at the text built so far, so a leading empty name adds no comma. nameList
            // must not be null.
            foreach (var name in nameList)
            {
                if (!String.IsNullOrEmpty(strNameList))
                    strNameList += ", ";
                strNameList += name;
            }
            // The joined list is appended right after the loaded content text, with nothing
            // inserted between them.
            taskDialog.ContentText += strNameList;

            InconsistencyChoice result = (InconsistencyChoice)Show(taskDialog);
            // Both custom results pass through; anything else becomes UseCurrentSettings, the
            // suppressed default.
            switch (result)
            {
                case InconsistencyChoice.UseCurrentSettings:
                case InconsistencyChoice.StopPlayback:
                    break;
                default:
                    result = InconsistencyChoice.UseCurrentSettings;
                    break;
            }
            return result;
        }

        /// <summary>
        /// PlaybackError
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="commandName"></param>
        /// <param name="commandPrompt"></param>
        /// <returns></returns>
        public PlaybackErrorChoice PlaybackError(bool showDialog, string commandName, List<string> commandPrompt, bool bfromOPM)
        {
            // This tests showDialog alone, so scripts, EXPERT and layout updates do not suppress
            // this dialog.
            if (showDialog)
            {

                // Both arguments are checked only on the dialog path; with showDialog false, nulls
                // pass and ContinuePlayback is returned.
                if (!DebugUtil.Verify(commandName != null, "Invalid command name."))
                    throw new ArgumentNullException("commandName", "Null or empty name parameter.");

                if (!DebugUtil.Verify(commandPrompt != null, "Invalid command prompt."))
                    throw new ArgumentNullException("commandPrompt", "Null or empty parameter.");

                string msg = null;
                // For OPM, the error text is used as it is; otherwise the command error text is a
                // format string that takes commandName as argument 0.
                if (bfromOPM)
                    msg = LocalResources.OPMERROR_PLAYBACK_ERROR;
                else
                {
                    msg = LocalResources.COMMAND_PLAYBACK_ERROR;
                    msg = string.Format(msg, commandName);
                }

                string FormattedErrorString = "";
                // Each prompt is prepended, so the list comes out reversed: {"p1","p2"} yields
                // "\tp2\n\tp1\n", with the last prompt first.
                foreach (var item in commandPrompt)
                {
                    FormattedErrorString = "\t" + item + "\n" + FormattedErrorString;
                }

                var args = new Dictionary<string, string>();
                // The COMMANDNAME key carries the whole formatted message, not just the command
                // name.
                args.Add("COMMANDNAME", msg);
                args.Add("FormattedErrorString", FormattedErrorString);

                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderPlaybackError, args);
                PlaybackErrorChoice result = (PlaybackErrorChoice)Show(taskDialog);
                // Unknown results become ContinuePlayback, the same as the no-dialog default.
                switch (result)
                {
                    case PlaybackErrorChoice.ContinuePlayback:
                        break;
                    case PlaybackErrorChoice.StopPlayback:
                        break;
                    default:
                        result = PlaybackErrorChoice.ContinuePlayback;
                        break;
                }
                return result;
            }

            return PlaybackErrorChoice.ContinuePlayback;
        }

        /// <summary>
        /// NoObjectsSelected
        /// </summary>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        public NoObjectsSelectedChoice NoObjectsSelected(bool showDialog)
        {
            // This checks only showDialog; the no-dialog default, SelectAndContinue, is also what
            // any unrecognized result becomes.
            if (showDialog)
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderNoObjectsSelected, null);
                NoObjectsSelectedChoice result = (NoObjectsSelectedChoice)Show(taskDialog);

                switch (result)
                {
                    case NoObjectsSelectedChoice.SelectAndContinue:
                        break;
                    case NoObjectsSelectedChoice.ContinueWithoutSelect:
                        break;
                    case NoObjectsSelectedChoice.StopPlayback:
                        break;
                    default:
                        result = NoObjectsSelectedChoice.SelectAndContinue;
                        break;
                }
                return result;
            }

            return NoObjectsSelectedChoice.SelectAndContinue;
        }

        /// <summary>
        /// InvalidName
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="parent"></param>
        /// <param name="status"></param>
        public void InvalidName(bool showDialog, Window parent, MacroNameStatus status)
        {
            // With a dialog, the generic invalid-name dialog appears and status is not consulted;
            // without one, status picks the command-line message.
            if (showDialog)
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderInvalidName, null);
                // When the caller's window is already realized, it becomes the owner, so the
                // dialog belongs to it rather than to AutoCAD.
                Show(taskDialog, parent);
            }
            else
            {
                if (status == MacroNameStatus.InvalidCharacters)
                {
                    WriteMessage(LocalResources.INVALID_CHAR_MSG + "\n");
                }
                else if (status == MacroNameStatus.NameTooLong)
                {
                    WriteMessage(LocalResources.NAME_TOO_LONG_MSG + "\n");
                }
                else
                {
                    // Only InvalidCharacters and NameTooLong have command-line text; any other
                    // status calls DebugUtil.Assert(false) and then throws ArgumentException.
                    DebugUtil.Assert(false, "Invalid usage of task dialog: InvalidName");
                    throw new ArgumentException("status", "Invalid MacroNameStatus");
                }
            }
        }

        /// <summary>
        /// ValueTypeMismatch
        /// </summary>
        /// <param name="showDialog"></param>
        public void ValueTypeMismatch(bool showDialog)
        {
            // When showDialog is false, this method reports the mismatch nowhere, neither as a
            // dialog nor on the command line.
            if (showDialog)
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderValueTypeMismatch, null);
                Show(taskDialog);
            }
        }

        /// <summary>
        /// NameAlreadyExists
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="parent"></param>
        /// <param name="macroName"></param>
        /// <returns></returns>
        public NameAlreadyExistsChoice NameAlreadyExists(bool showDialog, Window parent, string macroName)
        {
            // EXPERT is read before showDialog, so at 2 or above Replace is returned without any
            // dialog or prompt.
            int ExpertMode = Convert.ToInt32(Application.GetSystemVariable("EXPERT"));
            if (ExpertMode >= 2)
            {
                return NameAlreadyExistsChoice.Replace;
            }

            // Apart from EXPERT, only showDialog decides between dialog and command line; scripts
            // and layout updates are not consulted.
            if (showDialog)
            {
                if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))
                    throw new ArgumentNullException("macroName", "Null or empty name parameter.");

                var args = new Dictionary<string, string>();
                // The same name fills both the ObjectName and NewlyCreatedName values of the
                // definition.
                args.Add("ObjectName", macroName);
                args.Add("NewlyCreatedName", macroName);
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderNameAlreadyExists, args);

                NameAlreadyExistsChoice result = (NameAlreadyExistsChoice)Show(taskDialog, parent);
                // Any result other than Cancel (2) or Replace (1001) becomes Cancel, so Replace
                // comes back only when the user picks it.
                switch (result)
                {
                    case NameAlreadyExistsChoice.Cancel:
                        break;
                    case NameAlreadyExistsChoice.Replace:
                        break;
                    default:
                        result = NameAlreadyExistsChoice.Cancel;
                        break;
                }

                if (result == NameAlreadyExistsChoice.Cancel || result == NameAlreadyExistsChoice.Replace)
                    return result;
                else
                    return NameAlreadyExistsChoice.Cancel;
            }
            else
            {
                // The command-line path prints the notice first, then asks a Yes/No question.
                WriteMessage(LocalResources.NAME_ALREADY_EXIST + "\n");//Also put this in the command line
                // No is the default; Yes gives Replace, while No, Cancel or any other answer gives
                // Cancel. PromptForYesNo throws when no document is active.
                YesNoCancelResult yn = PromptForYesNo(LocalResources.NAME_OVERWRITE_MSG, YesNoCancelResult.No);
                if (yn == YesNoCancelResult.Yes)
                    return NameAlreadyExistsChoice.Replace;
                else
                    return NameAlreadyExistsChoice.Cancel;
            }
        }

        /// <summary>
        /// ConflictWithCommandName
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="parent"></param>
        public void ConflictWithCommandName(bool showDialog, Window parent)
        {
            // Without a dialog, the conflict is reported on the command line instead.
            if (showDialog)
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderConflictWithCommandName, null);
                Show(taskDialog, parent);
            }
            else
            {
                WriteMessage(LocalResources.NAME_CONFLICT_COMMAND_MSG + "\n");
            }
        }

        /// <summary>
        /// UserMessage
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="userMessage"></param>
        /// <returns></returns>
        public UserMessageChoice UserMessage(bool showDialog, string userMessage)
        {
            // This checks only showDialog; without a dialog the answer is Yes, and userMessage may
            // then be null.
            if (showDialog)
            {
                if (!DebugUtil.Verify(userMessage != null, "Invalid user message"))
                    throw new ArgumentNullException("userMessage", "Null or empty name parameter.");

                var args = new Dictionary<string, string> { { "UserMessage", userMessage } };
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderUserMessage, args);

                UserMessageChoice result = (UserMessageChoice)Show(taskDialog);
                // Yes (6) and No (7) come through as MessageBoxResult values; anything else is
                // treated as Yes.
                switch (result)
                {
                    case UserMessageChoice.Yes:
                    case UserMessageChoice.No:
                        break;
                    default:
                        result = UserMessageChoice.Yes;
                        break;
                }
                return result;
            }
            else
            {
                return UserMessageChoice.Yes;
            }
        }

        /// <summary>
        /// UnableToAccessDefaultFolder
        /// </summary>
        /// <param name="showDialog"></param>
        public void UnableToAccessDefaultFolder(bool showDialog)
        {
            // Silent when showDialog is false: nothing is written to the command line.
            if (showDialog)
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderUnableToAccessDefaultFolder, null);
                Show(taskDialog);
            }
        }

        /// <summary>
        /// ConfirmDeletionOfActionMacro
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="macroName"></param>
        /// <returns></returns>
        public ConfirmDeletionOfActionMacroChoice ConfirmDeletionOfActionMacro(bool showDialog, string macroName)
        {
            // Deletion is confirmed only by an explicit choice, because both the no-dialog path
            // and unrecognized results give Cancel.
            if (showDialog)
            {
                if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))
                    throw new ArgumentNullException("macroName", "Null or empty name parameter.");

                // ActionFilename is macroName followed by MacroManager.MacroFileExt, so the dialog
                // can name both the macro and its file.
                var args = new Dictionary<string, string>
                        {
                            { "ActionMacroName", macroName },
                            { "ActionFilename", macroName + MacroManager.MacroFileExt }
                        };
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderConfirmDeletionOfActionMacro, args);

                ConfirmDeletionOfActionMacroChoice result = (ConfirmDeletionOfActionMacroChoice)Show(taskDialog);
                // DeleteFile (1001) and Cancel (2) pass through; any other integer is turned into
                // Cancel.
                switch (result)
                {
                    case ConfirmDeletionOfActionMacroChoice.DeleteFile:
                    case ConfirmDeletionOfActionMacroChoice.Cancel:
                        break;
                    default:
                        result = ConfirmDeletionOfActionMacroChoice.Cancel;
                        break;
                }

                if (result == ConfirmDeletionOfActionMacroChoice.Cancel || result == ConfirmDeletionOfActionMacroChoice.DeleteFile)
                    return result;
                else
                    return ConfirmDeletionOfActionMacroChoice.Cancel;
            }

            return ConfirmDeletionOfActionMacroChoice.Cancel;
        }


        /// <summary>
        /// ConfirmDeletionOfItem
        /// </summary>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        public ConfirmDeletionOfItemChoice ConfirmDeletionOfItem(bool showDialog)
        {
            // Gated by CheckShowDialog, so an active script, EXPERT at 2 or more, or a layout
            // update yields Cancel without asking.
            if (!CheckShowDialog(showDialog))
            {
                return ConfirmDeletionOfItemChoice.Cancel;
            }

            var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderConfirmDeletionOfItem, null);

            ConfirmDeletionOfItemChoice result = (ConfirmDeletionOfItemChoice)Show(taskDialog);
            // Unrecognized results also become Cancel, so Delete is returned only when the user
            // chooses it.
            switch (result)
            {
                case ConfirmDeletionOfItemChoice.Delete:
                case ConfirmDeletionOfItemChoice.Cancel:
                    break;
                default:
                    result = ConfirmDeletionOfItemChoice.Cancel;
                    break;
            }

            if (result == ConfirmDeletionOfItemChoice.Cancel || result == ConfirmDeletionOfItemChoice.Delete)
                return result;
            else
                return ConfirmDeletionOfItemChoice.Cancel;
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="parent"></param>
        /// <param name="errorStr"></param>
        public void Error(bool showDialog, Window parent, string errorStr)
        {
            // When the dialog is suppressed, the error goes to the command line instead, and the
            // null check runs only on the dialog path.
            if (CheckShowDialog(showDialog))
            {
                if (!DebugUtil.Verify(errorStr != null, "Invalid error string"))
                    throw new ArgumentNullException("errorStr", "Null or empty parameter.");

                var args = new Dictionary<string, string> { { "Error", errorStr } };
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderError, args);

                Show(taskDialog, parent);
            }
            else
            {
                WriteMessage(errorStr);
            }
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="errorStr"></param>
        public void Error(bool showDialog, string errorStr)
        {
            // Overload without an owner window; Show then uses the AutoCAD main window.
            Error(showDialog, null, errorStr);
        }

        /// <summary>
        /// FileNameAlreadyExists
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="parent"></param>
        /// <param name="filename"></param>
        /// <param name="fullpath"></param>
        public void FileNameAlreadyExists(bool showDialog, Window parent, string filename, string fullpath)
        {
            // A suppressed dialog returns silently: no command-line message and no argument
            // checks.
            if (!CheckShowDialog(showDialog))
            {
                return;
            }

            if (!DebugUtil.Verify(filename != null, "Invalid file name"))
                throw new ArgumentNullException("filename", "Null or empty parameter.");

            if (!DebugUtil.Verify(fullpath != null, "Invalid file name"))
                throw new ArgumentNullException("fullpath", "Null or empty parameter.");

            // The definition receives both the bare file name and its full path as named values.
            var args = new Dictionary<string, string>
                {
                    { "FileName", filename },
                    { "FullPath", fullpath }
                };
            var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderFileNameAlreadyExists, args);

            Show(taskDialog, parent);
        }

        /// <summary>
        /// ConflictWithExistingMacroName
        /// </summary>
        /// <param name="showDialog"></param>
        /// <param name="macroName"></param>
        public void ConflictWithExistingMacroName(bool showDialog, string macroName)
        {
            // Suppressed dialogs return without a message, and macroName is then not checked.
            if (!CheckShowDialog(showDialog))
            {
                return;
            }

            if (!DebugUtil.Verify(macroName != null, "Invalid macro name"))
                throw new ArgumentNullException("macroName", "Null or empty name parameter.");

            var args = new Dictionary<string, string> { { "ActionMacroName", macroName } };
            // No parent is taken, so the AutoCAD main window is the owner.
            var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.ActionRecorderConflictWithExistingMacroName, args);

            Show(taskDialog);
        }
        #endregion

        #region Private tools
        /// <summary>
        /// With no active document, the message is dropped without error; otherwise it is written
        /// with one newline added.
        /// </summary>
        private void WriteMessage(string message, params object[] items)
        {
            if (Application.DocumentManager.MdiActiveDocument == null)
            {
                return;
            }
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // items are passed as format arguments, so message is treated as a format string.
            ed.WriteMessage(message + "\n", items);
        }

        /// <summary>
        /// Asks a Yes/No keyword question on the active document's command line. def must be Yes or
        /// No and becomes the keyword default; Cancel as def, or having no active document, throws
        /// InvalidOperationException.
        /// </summary>
        private YesNoCancelResult PromptForYesNo(string question, YesNoCancelResult def)
        {
            Document activeDoc = Application.DocumentManager.MdiActiveDocument;
            if (activeDoc == null)
            {
                throw new InvalidOperationException("No Document");
            }

            Editor ed = activeDoc.Editor;
            // The message is left empty here because SetMessageAndKeywords supplies both the
            // question and the keyword list "Yes No".
            PromptKeywordOptions pko = new PromptKeywordOptions("");
            pko.SetMessageAndKeywords(question, "Yes No");
            // The default keyword mirrors def, so the caller's fallback and the prompt's default
            // agree.
            if (YesNoCancelResult.No == def)
            {
                pko.Keywords.Default = "No";
            }
            else if (YesNoCancelResult.Yes == def)
            {
                pko.Keywords.Default = "Yes";
            }
            else
            {
                throw new InvalidOperationException("Invalid Parameter");
            }

            PromptResult pr = ed.GetKeywords(pko);
            // OK with Yes or No maps directly, and Cancel gives Cancel; None, any other status, or
            // an unexpected keyword string falls through to return def.
            switch (pr.Status)
            {
                case PromptStatus.None:
                    break;
                case PromptStatus.OK:
                    {
                        if (pr.StringResult.CompareTo("Yes") == 0)
                            return YesNoCancelResult.Yes;
                        else if (pr.StringResult.CompareTo("No") == 0)
                            return YesNoCancelResult.No;
                        break;
                    }
                case PromptStatus.Cancel:
                    return YesNoCancelResult.Cancel;
            }
            return def;
        }
        #endregion

        #region CommandNotRecordedOnDYNMODE
        /// <summary>
        /// CommandNotRecordedOnDYNMODE
        /// </summary>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        public CommandNotRecordedOnDYNMODEChoice CommandNotRecordedOnDYNMODE(bool showDialog)
        {
            // Gated by CheckShowDialog; the suppressed default and the fallback for an unknown
            // result differ, as the branches below show.
            if (CheckShowDialog(showDialog))
            {
                var taskDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                                            AcadTaskDialogs.ActionRecorderCommandNotRecordedOnDYNMODE, null);

                var result = (CommandNotRecordedOnDYNMODEChoice)Show(taskDialog);

                switch (result)
                {
                    case CommandNotRecordedOnDYNMODEChoice.TurnOffDYNMODE:
                    case CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording:
                        return result;
                    default:
                        // A result outside the two custom choices means continuing without
                        // recording.
                        result = CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording;
                        return result;
                }
            }
            // When the dialog is suppressed (a script, EXPERT at 2 or above, a layout update, or
            // showDialog false), the answer is TurnOffDYNMODE.
            return CommandNotRecordedOnDYNMODEChoice.TurnOffDYNMODE;
        }
        #endregion
    }
}
