/*
 * Tests of how the plug-in follows the host's drawings: document events announced by the services,
 * per-drawing data and event-source managers, saving a recording when its drawing closes, and the
 * relay that lets every event source peek at and rewrite a batch of recorded events before
 * subscribers get it. PeekingSource is a source type added to the services' type list at run time,
 * with a static OnPeek hook that Dispose resets so it cannot leak into the next test. GiveColor
 * finishes a color prompt on a drawing's command-line monitor, the input the command-line source
 * records as an item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.PreviousInput;
using Xunit;

namespace AcMr.Tests
{
    /// <summary>A source type added at run time; what it does when it peeks is set by the test.</summary>
    public class PeekingSource : EventSourceBase
    {
        /// <summary>
        /// Static, so one hook serves every PeekingSource in every open drawing.
        /// </summary>
        public static Action<IList<EventData>> OnPeek = delegate { };

        /// <summary>
        /// Reports Unchanged whatever the hook did; the relay test below shows that edits made to
        /// the list still decide what subscribers get.
        /// </summary>
        public override PeekEventStatus PeekEvent(IList<EventData> events)
        {
            OnPeek(events);
            return PeekEventStatus.Unchanged;
        }

        /// <summary>
        /// Any type other than EventStart or EventItem fires the end event.
        /// </summary>
        public void Record(RecordEventType type, INode node, bool remove)
        {
            RecordEventArgs ea = new RecordEventArgs { Node = node, RemoveNode = remove };
            if (type == RecordEventType.EventStart)
                FireRecordStart(ea);
            else if (type == RecordEventType.EventItem)
                FireRecordItem(ea);
            else
                FireRecordEnd(ea);
        }
    }

    public class DrawingTests : HostTest
    {
        static void GiveColor(Document doc)
        {
            // Fires an OK color input of ACI color 3 on the drawing's command-line monitor.
            CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc)
                .FireGetInputEnded(new GetInputEventArgs(InputKind.Color, PromptStatus.OK, Color.FromColorIndex(ColorMethod.ByAci, 3)));
        }

        [Fact]
        public void StartSetsUpTheServicesAndTerminateUnhooksTheDrawingEvents()
        {
            // After Initialize the services hold eleven source types, a dialog helper and all
            // recorder flags set.
            Assert.Equal(11, Services.EventSourceTypes.Count);
            Assert.NotNull(Services.TaskDialogUtilities);
            Assert.Equal(RecorderFlags.EnableAll, Services.RecorderFlags);

            int changes = 0;
            Services.CurrentDocumentChanged += delegate { changes++; };
            // Once terminated, opening and closing a drawing raises no CurrentDocumentChanged, so
            // the drawing events are unhooked.
            Plugin.Terminate();
            Application.DocumentManager.Add("Drawing2.dwg").CloseAndDiscard();

            Assert.Equal(0, changes);
        }

        [Fact]
        public void OpeningSwitchingAndClosingDrawingsAreAnnounced()
        {
            List<string> seen = new List<string>();
            Services.CurrentDocumentChanged += (s, e) => seen.Add(e.Id + " " + e.docData.Doc.Name);

            // Adding a drawing makes it current, giving Opened then Switched; switching back gives
            // Switched for Drawing1, and closing gives Closing. The manager is taken before the
            // close so the test can see it emptied.
            Document second = Application.DocumentManager.Add("Drawing2.dwg");
            Application.DocumentManager.MdiActiveDocument = Doc;
            EventSourceManager sources = (EventSourceManager)Data(second).EventSourceManager;
            second.CloseAndDiscard();

            Assert.Equal(new[] { "Opened Drawing2.dwg", "Switched Drawing2.dwg", "Switched Drawing1.dwg", "Closing Drawing2.dwg" }, seen);
            Assert.Null(Services.GetDocumentData(second, true));
            Assert.Empty(sources);
        }

        [Fact]
        public void ClosingARecordingDrawingStopsAndSavesTheRecordingSilently()
        {
            // One color input is recorded before the close; closing stops the recording, raises no
            // RecorderStateChanged and leaves Macro1 holding that one step.
            Recorder recorder = (Recorder)Data(Doc).MacroRecorder;
            recorder.StartRecording();
            GiveColor(Doc);
            int changes = 0;
            Services.RecorderStateChanged += delegate { changes++; };

            Doc.CloseAndDiscard();

            Assert.False(recorder.IsRecording);
            Assert.Equal(0, changes);
            using (FileStream file = File.OpenRead(MacroFile("Macro1")))
                Assert.Single(BaseNode.Load(file).Children);
        }

        [Fact]
        public void SourceTypesAddedOrRemovedAtRunTimeReachEveryOpenDrawing()
        {
            // Opened before the type is added, so adding must also reach drawings already open;
            // each gets exactly one PeekingSource bound to itself.
            Document second = Application.DocumentManager.Add("Drawing2.dwg");

            Services.EventSourceTypes.Add(typeof(PeekingSource));
            foreach (Document doc in new[] { Doc, second })
            {
                EventSourceManager sources = (EventSourceManager)Data(doc).EventSourceManager;
                Assert.Same(doc, sources.OfType<PeekingSource>().Single().Document);
            }

            // Removing the type takes its sources out of open drawings again.
            Services.EventSourceTypes.Remove(typeof(PeekingSource));
            Assert.Empty(((EventSourceManager)Data(second).EventSourceManager).OfType<PeekingSource>());
        }

        [Fact]
        public void RelayLetsEverySourcePeekAndChangeWhatReachesTheSubscribers()
        {
            Services.EventSourceTypes.Add(typeof(PeekingSource));
            IEventSourceManager sources = Data(Doc).EventSourceManager;
            List<RecordEventType> peeked = new List<RecordEventType>();
            PeekingSource.OnPeek = events => peeked.AddRange(events.Select(e => e.EventType));

            // Without subscribers the input is not relayed, so no source peeks.
            GiveColor(Doc);
            Assert.Empty(peeked);

            List<string> received = new List<string>();
            sources.RecordItem += (s, e) => received.Add("item " + s.GetType().Name);
            RecordEventHandler started = (s, e) => received.Add("start " + s.GetType().Name);
            sources.RecordStart += started;
            // With subscribers, the one item is peeked as a single EventItem and reaches the item
            // handler with the command-line source as sender.
            GiveColor(Doc);
            Assert.Equal(RecordEventType.EventItem, Assert.Single(peeked));
            Assert.Equal(new[] { "item CommandLineEventSource" }, received);

            // Emptying the list delivers nothing, so the count stays at one.
            PeekingSource.OnPeek = events => events.Clear();
            GiveColor(Doc);
            Assert.Single(received);

            // Appending a start copy of the item delivers the item and then the start, both with
            // the original sender.
            PeekingSource.OnPeek = events => events.Add(new EventData(events[0].Sender, events[0].Args, RecordEventType.EventStart));
            GiveColor(Doc);
            Assert.Equal(new[] { "item CommandLineEventSource", "item CommandLineEventSource", "start CommandLineEventSource" }, received);

            // With the start handler removed, the same hook delivers only the item, for four in
            // all.
            sources.RecordStart -= started;
            GiveColor(Doc);
            Assert.Equal("item CommandLineEventSource", received[3]);
            Assert.Equal(4, received.Count);
        }

        [Fact]
        public void SettingTheRecorderFlagsIsAnnounced()
        {
            int changes = 0;
            Services.RecorderFlagsChanged += delegate { changes++; };

            // Start already set EnableAll, yet setting the same value again raises
            // RecorderFlagsChanged once.
            Services.RecorderFlags = RecorderFlags.EnableAll;

            Assert.Equal(1, changes);
        }

        public override void Dispose()
        {
            // Resets the static hook so a later test's sources do nothing when peeking.
            PeekingSource.OnPeek = delegate { };
            base.Dispose();
        }
    }
}
