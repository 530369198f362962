// Stand-in for the task-dialog library and for the few WPF types the plug-in names. WPF does not
// run under Mono and no window is ever shown here: a task dialog records that it was shown and
// gives back the button that the host side chose beforehand, else it is closed unanswered.
using System;
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public class TaskDialog
    {
        /// <summary>The button a closed dialog gives back, the standard Cancel result.</summary>
        public const int Closed = 2;

        /// <summary>Host side: picks the button for each dialog shown; null closes it unanswered.</summary>
        public static Func<TaskDialog, int> Answer { get; set; }
        /// <summary>Host side: the dialog shown last.</summary>
        public static TaskDialog LastShown { get; set; }

        public static TaskDialog CreateFromFile(string source, string id, Dictionary<string, string> args)
        {
            return new TaskDialog { Id = id, Arguments = args ?? new Dictionary<string, string>(), ContentText = "" };
        }

        public string Id { get; private set; }
        public Dictionary<string, string> Arguments { get; private set; }
        public string ContentText { get; set; }
        public IntPtr Owner { get; private set; }

        public int Show(IntPtr owner)
        {
            Owner = owner;
            LastShown = this;
            return Answer == null ? Closed : Answer(this);
        }
    }

    public static class AcadTaskDialogs
    {
        public static string Source() { return "TaskDialogs"; }

        public const string ActionRecorderInsertUserInputRequest = "InsertUserInputRequest";
        public const string ActionRecorderPlaybackComplete = "PlaybackComplete";
        public const string ActionRecorderInputRequest = "InputRequest";
        public const string ActionRecorderInconsistency = "Inconsistency";
        public const string ActionRecorderPlaybackError = "PlaybackError";
        public const string ActionRecorderNoObjectsSelected = "NoObjectsSelected";
        public const string ActionRecorderInvalidName = "InvalidName";
        public const string ActionRecorderValueTypeMismatch = "ValueTypeMismatch";
        public const string ActionRecorderNameAlreadyExists = "NameAlreadyExists";
        public const string ActionRecorderConflictWithCommandName = "ConflictWithCommandName";
        public const string ActionRecorderUserMessage = "UserMessage";
        public const string ActionRecorderUnableToAccessDefaultFolder = "UnableToAccessDefaultFolder";
        public const string ActionRecorderConfirmDeletionOfActionMacro = "ConfirmDeletionOfActionMacro";
        public const string ActionRecorderConfirmDeletionOfItem = "ConfirmDeletionOfItem";
        public const string ActionRecorderError = "Error";
        public const string ActionRecorderFileNameAlreadyExists = "FileNameAlreadyExists";
        public const string ActionRecorderConflictWithExistingMacroName = "ConflictWithExistingMacroName";
        public const string ActionRecorderCommandNotRecordedOnDYNMODE = "CommandNotRecordedOnDYNMODE";
    }
}

namespace System.Windows.Media
{
    public class Visual { }
}

namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public class Window : Media.Visual { }

    public class ResourceDictionary { }

    public class Application
    {
        /// <summary>No XAML is loaded here: the dictionary is empty.</summary>
        public static object LoadComponent(Uri resourceLocator) { return new ResourceDictionary(); }
    }

    public class PresentationSource
    {
        /// <summary>No window is ever shown, so none has a presentation source.</summary>
        public static PresentationSource FromVisual(Media.Visual visual) { return null; }
    }
}

namespace System.Windows.Interop
{
    public class HwndSource : PresentationSource
    {
        public IntPtr Handle { get { return IntPtr.Zero; } }
    }
}
