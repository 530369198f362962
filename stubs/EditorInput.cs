// Stand-in for the CAD host's editor (a drawing's command line, view, UCS and implied selection).
// The host is not rebuilt: input sent to the editor is only shown on the host's command line, and
// prompts are answered from Application.UserInput.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK = 0,
        None,
        Cancel,
        Error
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class KeywordCollection : List<string>
    {
        public string Default { get; set; }
    }

    public class PromptKeywordOptions
    {
        public PromptKeywordOptions(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            Keywords.Clear();
            Keywords.AddRange(globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public class SelectionSet
    {
        readonly ObjectId[] m_ids;

        internal SelectionSet(ObjectId[] ids) { m_ids = ids; }

        public int Count { get { return m_ids.Length; } }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(SelectionSet value)
        {
            Value = value;
            Status = value == null ? PromptStatus.Error : PromptStatus.OK;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public sealed class Editor
    {
        /// <summary>Sent as input, it lets the user type the value at the prompt.</summary>
        public const string PauseToken = "\\";

        ViewTableRecord m_view = new ViewTableRecord { CenterPoint = new Point2d(0, 0), Height = 10, Width = 16 };
        SelectionSet m_implied;

        internal Editor() { }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        /// <summary>Host side: whether the user is dragging.</summary>
        public bool IsDragging { get; set; }

        public ViewTableRecord GetCurrentView()
        {
            return m_view.Clone();
        }

        public void SetCurrentView(ViewTableRecord value)
        {
            m_view = value.Clone();
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            Application.Print(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>
        /// Sends input to the running command; each value shows as one line. "\x03" cancels, and
        /// the pause token takes one line of the user's input.
        /// </summary>
        public void Command(params object[] parameter)
        {
            // Nothing is run in this stub: each item is only echoed, whereas the host's
            // Editor.Command passes the input to a real command and waits for it.
            foreach (object item in parameter)
            {
                string text = Format(item);
                if (text == "\x03")
                    text = "*Cancel*";
                else if (text == PauseToken)
                    text = Application.UserInput.ReadLine() ?? "";
                Application.Print(text + "\n");
            }
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                Application.Print(options.Message);
                string line = Application.UserInput.ReadLine();
                Application.Print((line ?? "*Cancel*") + "\n");
                if (line == null)
                    return new PromptResult(PromptStatus.Cancel, null);
                line = line.Trim();
                // An empty reply always gives None in this stub; the host gives None only when the
                // options allow it through AllowNone, and otherwise prompts again.
                if (line.Length == 0)
                    return new PromptResult(PromptStatus.None, null);
                foreach (string keyword in options.Keywords)
                {
                    if (keyword.StartsWith(line, StringComparison.OrdinalIgnoreCase))
                        return new PromptResult(PromptStatus.OK, keyword);
                }
                Application.Print("Invalid option keyword.\n");
            }
        }

        public PromptSelectionResult SelectImplied()
        {
            return new PromptSelectionResult(m_implied);
        }

        /// <summary>Host side: the objects selected before a command.</summary>
        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            m_implied = selectedObjects.Length == 0 ? null : new SelectionSet(selectedObjects);
        }

        static string Format(object item)
        {
            if (item is Point3d)
            {
                Point3d p = (Point3d)item;
                return FormattableString.Invariant($"{p.X},{p.Y},{p.Z}");
            }
            if (item is Point2d)
            {
                Point2d p = (Point2d)item;
                return FormattableString.Invariant($"{p.X},{p.Y}");
            }
            return Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
