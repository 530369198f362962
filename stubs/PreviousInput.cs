// Stand-in for the CAD host's command-line monitor: per drawing, it reports each input given at a
// prompt and each selection operation. The host is not rebuilt; host-side calls raise the events.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.PreviousInput
{
    public enum SelectionMode { Box, Last, Previous, All, WindowPolygon, CrossingPolygon, Fence, Crossing, Window, Group }

    [Flags]
    public enum SelectionFlags { Undone = 1 }

    /// <summary>The kind of value a prompt asked for.</summary>
    public enum InputKind { Other, Color }

    public class GetInputEventArgs : EventArgs
    {
        public GetInputEventArgs(InputKind kind, PromptStatus status, object value)
        {
            Kind = kind;
            Status = status;
            Value = value;
        }

        public InputKind Kind { get; }
        public PromptStatus Status { get; }
        public object Value { get; }
    }

    public class SelectOperationEventArgs : EventArgs
    {
        public SelectionMode SelectionMode { get; set; }
        public bool IsAdding { get; set; } = true;
        public bool IsSubSelection { get; set; }
        public bool IsCrossingBox { get; set; }
        public bool IsCancel { get; set; }
        public int SelectionFlags { get; set; }
        public List<Point3d> Points { get; } = new List<Point3d>();
    }

    public class CommandLineMonitor
    {
        public event EventHandler<GetInputEventArgs> GetInputEnded;
        public event EventHandler<SelectOperationEventArgs> SelectOperationEnded;

        /// <summary>Host side: the user answered a prompt.</summary>
        public void FireGetInputEnded(GetInputEventArgs e)
        {
            if (GetInputEnded != null)
                GetInputEnded(this, e);
        }

        /// <summary>Host side: the user finished a selection step.</summary>
        public void FireSelectOperationEnded(SelectOperationEventArgs e)
        {
            if (SelectOperationEnded != null)
                SelectOperationEnded(this, e);
        }
    }

    public class CommandLineMonitorServices
    {
        static readonly CommandLineMonitorServices s_instance = new CommandLineMonitorServices();
        readonly Dictionary<Document, CommandLineMonitor> m_monitors = new Dictionary<Document, CommandLineMonitor>();

        public static CommandLineMonitorServices Instance() { return s_instance; }

        public CommandLineMonitor GetCommandLineMonitor(Document doc)
        {
            CommandLineMonitor monitor;
            if (!m_monitors.TryGetValue(doc, out monitor))
                m_monitors[doc] = monitor = new CommandLineMonitor();
            return monitor;
        }
    }
}
