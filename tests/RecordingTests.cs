/*
 * Drives a drawing's macro recorder through the host's input, selection and in-place-edit events
 * and checks what it records. The first test subscribes to the recorder, recent-list and
 * macro-collection events. It records a session that also touches a second drawing, stops twice,
 * then checks the event order, the saved macro's status, that it runs as a command, and the node
 * types read back from its file. The second test feeds start, item, removal and end records
 * straight into one event source and checks the node tree they build.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.PreviousInput;
using Xunit;

namespace AcMr.Tests
{
    public class RecordingTests : HostTest
    {
        [Fact]
        public void RecordingTurnsTheDrawingsHostEventsIntoASavedMacro()
        {
            Recorder recorder = (Recorder)Data(Doc).MacroRecorder;
            List<string> events = new List<string>();
            // Handlers append to one list so that the assertion after stopping can compare the
            // exact order of all notifications.
            Services.RecorderStateChanged += (s, e) => events.Add("recording " + ((Recorder)s).IsRecording);
            Macros.MacroMRUListChanged += (s, e) => events.Add("recent " + e.Id + " " + e.MacroName);
            Macros.MacroCollectionModified += (s, e) => events.Add("macros " + e.Id + " " + e.Proxy.Name);

            recorder.StartRecording();
            MacroProxy proxy = recorder.Proxy;
            Assert.Equal(MacroProxy.StatusFlag.eRecording, proxy.Status);
            // The first recording is expected to be named Macro1; the later lookup, the command
            // name and the file name all depend on it.
            Assert.Equal("Macro1", proxy.Name);

            CommandLineMonitor monitor = CommandLineMonitorServices.Instance().GetCommandLineMonitor(Doc);
            monitor.FireGetInputEnded(new GetInputEventArgs(InputKind.Color, PromptStatus.OK, Color.FromRgb(1, 2, 3)));
            // The expected child list has no entry for this input, so input of kind Other must
            // leave no node in the macro.
            monitor.FireGetInputEnded(new GetInputEventArgs(InputKind.Other, PromptStatus.OK, "typed"));
            // A box selection with two corners is expected to become a SelectObjectsModeNode
            // holding two SelectObjectsPointNode children.
            SelectOperationEventArgs selection = new SelectOperationEventArgs { SelectionMode = SelectionMode.Box };
            selection.Points.Add(new Point3d(1, 1, 0));
            selection.Points.Add(new Point3d(5, 5, 0));
            monitor.FireSelectOperationEnded(selection);
            IPEEventManager.Instance().FireIPEExited(new IPEEventArgs(new MText { Contents = "m" }, IPEEventArgs.IPEExitStatus.MText));
            IPEEventManager.Instance().FireIPEExited(new IPEEventArgs(new DBText { TextString = "t" }, IPEEventArgs.IPEExitStatus.Text));

            // Nothing fired after the second drawing is added appears in the expected nodes, so
            // these events must not reach the first drawing's recording.
            Document other = Application.DocumentManager.Add("Drawing2.dwg");
            CommandLineMonitorServices.Instance().GetCommandLineMonitor(other)
                .FireGetInputEnded(new GetInputEventArgs(InputKind.Color, PromptStatus.OK, Color.FromRgb(1, 2, 3)));
            IPEEventManager.Instance().FireIPEExited(new IPEEventArgs(new DBText { TextString = "t" }, IPEEventArgs.IPEExitStatus.Text));
            Application.DocumentManager.MdiActiveDocument = Doc;

            recorder.StopRecording();
            // The second stop must be a no-op, because the events list holds only one stop and one
            // pair of Added notices.
            recorder.StopRecording();

            // The recorder state changes come first; the recent list and macro collection learn of
            // the macro only after recording stops.
            Assert.Equal(new[] { "recording True", "recording False", "recent Added Macro1", "macros Added Macro1" }, events);
            Assert.Equal(MacroProxy.StatusFlag.eLoaded, proxy.Status);
            Assert.True(Macros.HasMacro("Macro1"));
            Assert.True(Autodesk.AutoCAD.Internal.Utils.ExecuteCommand("Macro1"));
            INode macro;
            // Reading the file back checks the saved form of the macro rather than the tree held
            // in memory.
            using (FileStream file = File.OpenRead(MacroFile("Macro1")))
                macro = BaseNode.Load(file);
            Assert.Equal(new[] { "GetColorNode", "SelectObjectsModeNode", "InPlaceEditMTextNode", "InPlaceEditTextNode" },
                macro.Children.Select(n => n.GetType().Name));
            Assert.Equal(2, macro.Children[1].Children.OfType<SelectObjectsPointNode>().Count());
            // Loading must rebuild parent links, so a point node leads back to its selection node.
            Assert.Same(macro.Children[1], macro.Children[1].Children[0].Parent);
        }

        [Fact]
        public void RecordStartOpensALevelUntilItsEndAndAnItemCanBeTakenOut()
        {
            // Registering the type makes the drawing's source manager hold a PeekingSource, and
            // Single requires exactly one.
            Services.EventSourceTypes.Add(typeof(PeekingSource));
            PeekingSource source = ((EventSourceManager)Data(Doc).EventSourceManager).OfType<PeekingSource>().Single();
            Recorder recorder = (Recorder)Data(Doc).MacroRecorder;
            recorder.StartRecording();
            MacroNode macro = (MacroNode)recorder.Proxy.Macro;
            INode outer = new ProbeNode("outer", InvokeStatus.OK), inner = new ProbeNode("inner", InvokeStatus.OK);
            INode dropped = new ProbeNode("dropped", InvokeStatus.OK), after = new ProbeNode("after", InvokeStatus.OK);

            // EventStart opens a level, so items go under outer until its EventEnd. Repeating
            // dropped with true takes it out again and leaves it with no parent. After the end,
            // after lands at macro level.
            source.Record(RecordEventType.EventStart, outer, false);
            source.Record(RecordEventType.EventItem, inner, false);
            source.Record(RecordEventType.EventItem, dropped, false);
            source.Record(RecordEventType.EventItem, dropped, true);
            source.Record(RecordEventType.EventEnd, outer, false);
            source.Record(RecordEventType.EventItem, after, false);

            Assert.Equal(new[] { outer, after }, macro.Children);
            Assert.Equal(new[] { inner }, outer.Children);
            Assert.Null(dropped.Parent);
        }
    }
}
