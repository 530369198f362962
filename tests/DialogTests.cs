/*
 * Tests of the plug-in's task-dialog helper, reached through the recorder services of a freshly
 * started plug-in. Each test calls the helper, then checks the dialog it showed through
 * TaskDialog.LastShown and the text it wrote through the command-line history in Lines.
 * TaskDialog.Answer, when set, gives the result a shown dialog returns. CMDACTIVE, EXPERT and the
 * helper's DuringWPFLayoutUpdating flag are set and reset around calls to steer the helper between
 * a dialog and the command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.Windows;
using Xunit;
using Dialogs = Autodesk.AutoCAD.MacroRecorder.TaskDialogUtil;

namespace AcMr.Tests
{
    public class DialogTests : HostTest
    {
        /// <summary>
        /// A property rather than a cached field, so each access reads the helper of the services
        /// that HostTest builds anew for every test.
        /// </summary>
        static Dialogs Util
        {
            get { return Services.TaskDialogUtilities; }
        }

        /// <summary>
        /// Returns the Id of the last shown dialog, or "none", and clears LastShown so the next
        /// call reports only dialogs shown after this one.
        /// </summary>
        static string Shown()
        {
            TaskDialog shown = TaskDialog.LastShown;
            TaskDialog.LastShown = null;
            return shown == null ? "none" : shown.Id;
        }

        [Fact]
        public void ErrorDialogIsOwnedByTheMainWindowAndFlaggedWhileItShows()
        {
            // Cleared first so the last assertion shows that Error resets it; the answer callback
            // samples the flag while the dialog is up and returns TaskDialog.Closed as the
            // dialog's result.
            Util.IsDisplayMacroTaskDialog = false;
            bool flagged = false;
            TaskDialog.Answer = dialog => { flagged = Util.IsDisplayMacroTaskDialog; return TaskDialog.Closed; };

            // A WPF window is passed as parent, yet the assertion below expects the owner to be
            // the host main window's handle.
            Util.Error(true, new System.Windows.Window(), "boom");

            Assert.Equal("boom", TaskDialog.LastShown.Arguments["Error"]);
            Assert.Equal(Application.MainWindow.Handle, TaskDialog.LastShown.Owner);
            Assert.True(flagged);
            Assert.False(Util.IsDisplayMacroTaskDialog);
            // The message went to the dialog only, so nothing reached the command line.
            Assert.Empty(Lines);
        }

        [Fact]
        public void DialogsGiveWayToTheCommandLineWhenNotAskedForOrNotWanted()
        {
            // Four ways to skip the dialog, each writing its text as one command-line line: a
            // false first argument, CMDACTIVE 4, a WPF layout update in progress, and EXPERT 2.
            Util.Error(false, "not asked");
            Application.SetSystemVariable("CMDACTIVE", 4);
            Util.Error(true, "script");
            Application.SetSystemVariable("CMDACTIVE", 0);
            Util.DuringWPFLayoutUpdating = true;
            Util.Error(true, "layout");
            Util.DuringWPFLayoutUpdating = false;
            Application.SetSystemVariable("EXPERT", 2);
            Util.Error(true, "expert");
            Assert.Equal(new[] { "not asked", "script", "layout", "expert" }, Lines);
            Assert.Equal("none", Shown());

            // With EXPERT still 2, NoObjectsSelected still shows its dialog, while Inconsistency
            // returns UseCurrentSettings without one and PlaybackComplete writes its text as the
            // fifth line, index 4 after the four errors.
            Util.NoObjectsSelected(true);
            Assert.Equal("NoObjectsSelected", Shown());
            Assert.Equal(Dialogs.InconsistencyChoice.UseCurrentSettings, Util.Inconsistency(true, new List<string>()));
            Assert.Equal("none", Shown());
            Util.PlaybackComplete(true);
            Assert.Equal("none", Shown());
            Assert.Equal("Macro playback complete.", Lines[4]);
            // EXPERT is back to 0, but a false first argument alone still keeps the dialog from
            // showing.
            Application.SetSystemVariable("EXPERT", 0);
            Util.Inconsistency(false, new List<string>());
            Assert.Equal("none", Shown());
        }

        [Fact]
        public void AnswerThatIsNoButtonOfTheDialogGivesTheMethodsDefault()
        {
            // 42 matches no button, so each method falls back to its default;
            // CommandNotRecordedOnDYNMODE gives ContinueNoRecording for true and TurnOffDYNMODE
            // for false.
            TaskDialog.Answer = dialog => 42;

            Assert.Equal(Dialogs.InsertUserInputRequestChoice.AskForUserInput, Util.InsertUserInputRequest(true));
            Assert.Equal(Dialogs.InputRequestChoice.ProvideInput, Util.InputRequest(true, "LINE"));
            Assert.Equal(Dialogs.InconsistencyChoice.UseCurrentSettings, Util.Inconsistency(true, new List<string>()));
            Assert.Equal(Dialogs.PlaybackErrorChoice.ContinuePlayback, Util.PlaybackError(true, "LINE", new List<string>(), false));
            Assert.Equal(Dialogs.NoObjectsSelectedChoice.SelectAndContinue, Util.NoObjectsSelected(true));
            Assert.Equal(Dialogs.NameAlreadyExistsChoice.Cancel, Util.NameAlreadyExists(true, null, "M"));
            Assert.Equal(Dialogs.UserMessageChoice.Yes, Util.UserMessage(true, "hi"));
            Assert.Equal(Dialogs.ConfirmDeletionOfActionMacroChoice.Cancel, Util.ConfirmDeletionOfActionMacro(true, "M"));
            Assert.Equal(Dialogs.ConfirmDeletionOfItemChoice.Cancel, Util.ConfirmDeletionOfItem(true));
            Assert.Equal(Dialogs.CommandNotRecordedOnDYNMODEChoice.ContinueNoRecording, Util.CommandNotRecordedOnDYNMODE(true));
            Assert.Equal(Dialogs.CommandNotRecordedOnDYNMODEChoice.TurnOffDYNMODE, Util.CommandNotRecordedOnDYNMODE(false));
        }

        [Fact]
        public void NameAlreadyExistsAsksOnTheCommandLineWithoutADialog()
        {
            // Two answers for two prompts: the empty first line gives Cancel, "y" gives Replace;
            // the prompt text is the first history line.
            Application.UserInput = new StringReader("\ny\n");
            Assert.Equal(Dialogs.NameAlreadyExistsChoice.Cancel, Util.NameAlreadyExists(false, null, "M"));
            Assert.Equal(Dialogs.NameAlreadyExistsChoice.Replace, Util.NameAlreadyExists(false, null, "M"));
            Assert.Equal("A macro of this name already exists.", Lines[0]);

            // EXPERT 2 gives Replace at once, even when a dialog is asked for, and shows nothing.
            Application.SetSystemVariable("EXPERT", 2);
            Assert.Equal(Dialogs.NameAlreadyExistsChoice.Replace, Util.NameAlreadyExists(true, null, "M"));
            Assert.Equal("none", Shown());

            Application.SetSystemVariable("EXPERT", 0);
            // With no drawing left there is no command line to ask on, so the command-line path
            // throws.
            Doc.CloseAndDiscard();
            Assert.Throws<InvalidOperationException>(() => Util.NameAlreadyExists(false, null, "M"));
        }

        [Fact]
        public void DialogTextsAreMadeFromTheirArguments()
        {
            // The list is joined with ", " into the dialog's content text.
            Util.Inconsistency(true, new List<string> { "A", "B" });
            Assert.Equal("A, B", TaskDialog.LastShown.ContentText);

            // Lines come out last first, each tab-indented and newline-ended: p1, p2 gives
            // "\tp2\n\tp1\n"; the last argument switches the wording from a command to a property
            // change.
            Util.PlaybackError(true, "LINE", new List<string> { "p1", "p2" }, false);
            Assert.Equal("\tp2\n\tp1\n", TaskDialog.LastShown.Arguments["FormattedErrorString"]);
            Assert.Equal("The command LINE could not be played back.", TaskDialog.LastShown.Arguments["COMMANDNAME"]);
            Util.PlaybackError(true, "LINE", new List<string>(), true);
            Assert.Equal("A property change could not be played back.", TaskDialog.LastShown.Arguments["COMMANDNAME"]);

            // ActionFilename is the macro name with the macro file extension appended.
            Util.ConfirmDeletionOfActionMacro(true, "M");
            Assert.Equal("M" + MacroManager.MacroFileExt, TaskDialog.LastShown.Arguments["ActionFilename"]);
        }

        [Fact]
        public void MessagesWithoutADialogGoToTheCommandLineOfTheCurrentDrawing()
        {
            // Each handled status writes its message and then an empty line; OSReserved throws
            // ArgumentException and adds no lines, so four lines in all.
            Util.InvalidName(false, null, MacroNameStatus.InvalidCharacters);
            Util.InvalidName(false, null, MacroNameStatus.NameTooLong);
            Assert.Throws<ArgumentException>(() => Util.InvalidName(false, null, MacroNameStatus.OSReserved));
            Assert.Equal(new[] { "A macro name holds only letters, digits, - and _.", "", "The macro name is too long.", "" }, Lines);

            // With no current drawing the message is dropped and the count stays at four.
            Doc.CloseAndDiscard();
            Util.Error(false, "dropped");
            Assert.Equal(4, Lines.Length);
        }

        [Fact]
        public void PlaybackErrorsAreHandledByTheUsersChoice()
        {
            // A null error manager and a Fatal error both give Cancel without any dialog.
            Assert.Equal(InvokeStatus.Cancel, Services.HandleError(null, false));
            Assert.Equal(InvokeStatus.Cancel, Services.HandleError(new ErrorManager(ErrorType.Fatal, "M"), false));
            Assert.Equal("none", Shown());

            // The formatted text holds the error's description and then the five newest
            // command-line lines, newest first: l6 down to l2, with l1 left out.
            Doc.Editor.WriteMessage("l1\nl2\nl3\nl4\nl5\nl6\n");
            ErrorManager skippable = new ErrorManager(ErrorType.Skippable, "M") { Description = "lost" };
            TaskDialog.Answer = dialog => (int)Dialogs.PlaybackErrorChoice.ContinuePlayback;
            Assert.Equal(InvokeStatus.Continue, Services.HandleError(skippable, false));
            Assert.Equal("\tlost\n\tl6\n\tl5\n\tl4\n\tl3\n\tl2\n", TaskDialog.LastShown.Arguments["FormattedErrorString"]);
            TaskDialog.Answer = dialog => (int)Dialogs.PlaybackErrorChoice.StopPlayback;
            Assert.Equal(InvokeStatus.Cancel, Services.HandleError(new ErrorManager(ErrorType.Skippable, "M"), false));

            // A UserCorrectable error asks through the no-objects-selected dialog;
            // SelectAndContinue and the two values after it give Interact, Continue and Cancel,
            // and the last result stays in ReturnStatus.
            ErrorManager fixable = new ErrorManager(ErrorType.UserCorrectable, "M");
            InvokeStatus[] results = new InvokeStatus[3];
            for (int i = 0; i < 3; ++i)
            {
                // The lambda captures the loop variable, but HandleError calls it within the same
                // pass, so it sees that pass's value of i.
                TaskDialog.Answer = dialog => (int)Dialogs.NoObjectsSelectedChoice.SelectAndContinue + i;
                results[i] = Services.HandleError(fixable, false);
            }
            Assert.Equal(new[] { InvokeStatus.Interact, InvokeStatus.Continue, InvokeStatus.Cancel }, results);
            Assert.Equal(InvokeStatus.Cancel, fixable.ReturnStatus);
        }
    }
}
