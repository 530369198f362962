/*
 * Tests of macro step nodes: saving and loading them through their property bag, invoking them,
 * and how each kind of step (color prompt, in-place MText and text edit, object selection) replays
 * into the host. ProbeNode is a minimal serializable step that writes to a static log and returns
 * a fixed status. Bag reads a node's bag through ISerializable.GetObjectData and turns each value
 * into base64 BinaryFormatter bytes, so bags compare by value. Replays are checked through the
 * command-line history, the host's in-place-edit manager and the entities in the drawing's current
 * space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.PreviousInput;
using Autodesk.Windows;
using Xunit;
using ExitStatus = Autodesk.AutoCAD.Internal.Reactors.IPEEventArgs.IPEExitStatus;

namespace AcMr.Tests
{
    /// <summary>A node that logs its steps and gives the status it was made with.</summary>
    [Serializable]
    public class ProbeNode : CommonNode
    {
        /// <summary>
        /// Static and shared by every ProbeNode; tests point it at a list and Dispose resets it.
        /// </summary>
        public static Action<string> Log = delegate { };
        string m_name;
        InvokeStatus m_status;

        public ProbeNode(string name, InvokeStatus status)
        {
            m_name = name;
            m_status = status;
        }

        protected ProbeNode(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Adds the name and status under "name" and "status" after the base class's entries, one
        /// helper call per field, with bSave choosing the direction.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper("name", ref m_name, bSave);
            BagExchangeDataHelper("status", ref m_status, bSave);
        }

        protected override void PreInvokeImp() { Log("pre " + m_name); }

        /// <summary>
        /// Returns the status given at construction, so a test decides whether a macro goes on
        /// after this step.
        /// </summary>
        protected override InvokeStatus InvokeImp()
        {
            Log("run " + m_name);
            return m_status;
        }
    }

    public class NodeTests : HostTest
    {
        /// <summary>What a node puts in its bag, each value as the bytes it is stored as.</summary>
        static Dictionary<string, string> Bag(INode node)
        {
            // m_children is skipped because child nodes are compared one by one as nodes of their
            // own.
            SerializationInfo info = new SerializationInfo(node.GetType(), new FormatterConverter());
            ((ISerializable)node).GetObjectData(info, new StreamingContext());
            Dictionary<string, string> bag = new Dictionary<string, string>();
            foreach (SerializationEntry entry in info)
                if (entry.Name != "m_children")
                    bag[entry.Name] = Stored(entry.Value);
            return bag;
        }

        static string Stored(object value)
        {
            // Null gets its own marker instead of being serialized.
            if (value == null)
                return "null";
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            return Convert.ToBase64String(stream.ToArray());
        }

        static GetColorNode ColorNode(PromptStatus status, object value)
        {
            return new GetColorNode(null, new GetInputEventArgs(InputKind.Color, status, value));
        }

        MText FullMText()
        {
            // Sets every property the MText node keeps, mostly to non-default values, with a field
            // code in the contents.
            return new MText
            {
                Contents = "A %<\\AcVar Date>%", Location = new Point3d(1, 2, 3), TextHeight = 2.5, Rotation = 0.5,
                TextStyle = Doc.Database.Textstyle, Width = 40, Attachment = AttachmentPoint.MiddleCenter,
                LineSpaceDistance = 4, LineSpacingFactor = 1.5, LineSpacingStyle = LineSpacingStyle.Exactly,
                FlowDirection = FlowDirection.TopToBottom, Annotative = AnnotativeStates.True,
                ColumnType = ColumnType.StaticColumns, ColumnCount = 3, ColumnFlowReversed = true, ColumnGutterWidth = 2,
                ColumnWidth = 12, ColumnAutoHeight = false, Height = 30, BackgroundFill = true, UseBackgroundColor = true, BackgroundScaleFactor = 1.25,
                BackgroundFillColor = Color.FromColorIndex(ColorMethod.ByAci, 5),
            };
        }

        /// <summary>The step that the drawing's command-line source makes of a host selection.</summary>
        SelectObjectsModeNode Selection(SelectOperationEventArgs ea)
        {
            // Captures the node passed to RecordItem while a selection ends on the drawing's
            // monitor; the handler is removed afterwards so later events cannot overwrite it.
            INode node = null;
            RecordEventHandler take = delegate (object sender, RecordEventArgs e) { node = e.Node; };
            IEventSourceManager sources = Data(Doc).EventSourceManager;
            sources.RecordItem += take;
            CommandLineMonitorServices.Instance().GetCommandLineMonitor(Doc).FireSelectOperationEnded(ea);
            sources.RecordItem -= take;
            return (SelectObjectsModeNode)node;
        }

        static IEnumerable<Entity> CurrentSpace(Document doc)
        {
            // Every entity in the drawing's current space, opened for read.
            BlockTableRecord space = (BlockTableRecord)doc.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return space.Select(id => (Entity)id.GetObject(OpenMode.ForRead));
        }

        [Fact]
        public void SavedMacroWithAllFiveNodeKindsLoadsBackEqual()
        {
            GetColorNode color = ColorNode(PromptStatus.OK, Color.FromRgb(10, 20, 30));
            color.Paused = true;
            SelectOperationEventArgs ea = new SelectOperationEventArgs { SelectionMode = SelectionMode.Fence, IsCrossingBox = true };
            ea.Points.Add(new Point3d(1, 2, 3));
            MacroNode macro = new MacroNode();
            macro.AddChild(color);
            macro.AddChild(new InPlaceEditMTextNode(new IPEEventArgs(FullMText(), ExitStatus.MTextEdited)));
            macro.AddChild(new InPlaceEditTextNode(new IPEEventArgs(new DBText { TextString = "t", Justify = AttachmentPoint.TopLeft }, ExitStatus.Text)));
            macro.AddChild(Selection(ea));

            MemoryStream stream = new MemoryStream();
            macro.Save(stream);
            stream.Position = 0;
            INode loaded = BaseNode.Load(stream);

            // The selection node at index 3 has children, so they are added to the list; types and
            // bags must match pair by pair.
            INode[] before = macro.Children.Concat(macro.Children[3].Children).ToArray();
            INode[] after = loaded.Children.Concat(loaded.Children[3].Children).ToArray();
            Assert.Equal(before.Select(n => n.GetType()), after.Select(n => n.GetType()));
            for (int i = 0; i < before.Length; ++i)
                Assert.Equal(Bag(before[i]), Bag(after[i]));
            // The loaded child's Parent is the loaded selection node, not the one that was saved.
            Assert.Same(loaded.Children[3], after[4].Parent);
        }

        [Fact]
        public void AKeyMissingOnLoadKeepsTheFieldsDefault()
        {
            SerializationInfo info = new SerializationInfo(typeof(InPlaceEditMTextNode), new FormatterConverter());
            // Only m_width is in the bag; the other fields keep their constructor defaults, such
            // as original IPE mode 1, column width 1.0 and auto height true.
            info.AddValue("m_width", 7.0);
            InPlaceEditMTextNode node = (InPlaceEditMTextNode)Activator.CreateInstance(typeof(InPlaceEditMTextNode),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { info, new StreamingContext() }, null);

            Dictionary<string, string> bag = Bag(node);
            Assert.Equal(Stored(7.0), bag["m_width"]);
            Assert.Equal(Stored(1), bag["m_originalIPEMode"]);
            Assert.Equal(Stored(1.0), bag["m_columnWidth"]);
            Assert.Equal(Stored(true), bag["m_columnAutoHeight"]);
        }

        [Fact]
        public void InvokingRunsPreInvokeThenInvokeAndChildrenStopAtTheFirstThatIsNotOK()
        {
            List<string> log = new List<string>();
            ProbeNode.Log = log.Add;
            MacroNode macro = new MacroNode();
            macro.AddChild(new ProbeNode("a", InvokeStatus.OK));
            macro.AddChild(new ProbeNode("b", InvokeStatus.Interact));
            macro.AddChild(new ProbeNode("c", InvokeStatus.OK));

            // Each child runs pre then run; b returns Interact, so c never runs and the macro
            // returns Interact.
            Assert.Equal(InvokeStatus.Interact, macro.Invoke());
            Assert.Equal(new[] { "pre a", "run a", "pre b", "run b" }, log);
        }

        [Fact]
        public void ColorNodeReplaysEachKindOfInput()
        {
            // The "5" answers the prompt of the paused node, the last in the list.
            Application.UserInput = new StringReader("5\n");
            GetColorNode paused = ColorNode(PromptStatus.OK, Color.FromColorIndex(ColorMethod.ByAci, 1));
            paused.Paused = true;
            GetColorNode[] nodes =
            {
                ColorNode(PromptStatus.OK, Color.FromNames("RED 1", "BOOK")),
                ColorNode(PromptStatus.OK, Color.FromRgb(10, 20, 30)),
                ColorNode(PromptStatus.OK, Color.FromColorIndex(ColorMethod.ByAci, 7)),
                ColorNode(PromptStatus.None, null),
                ColorNode(PromptStatus.Cancel, null),
                ColorNode(PromptStatus.OK, "bylayer"),
                paused,
            };

            Assert.All(nodes, n => Assert.Equal(InvokeStatus.OK, n.Invoke()));
            // A book color sends _CO, the book and the color name; RGB sends _T and the values;
            // None sends an empty line and Cancel sends *Cancel*.
            Assert.Equal(new[] { "_CO", "BOOK", "RED 1", "_T", "10,20,30", "7", "", "*Cancel*", "bylayer", "5" }, Lines);
            // The display text shows the recorded value; for the paused node that is 1 when true
            // is passed and empty when false is.
            Assert.Equal(new[] { "RED 1", "10,20,30", "7", "", "<Cancel>", "bylayer", "1" }, nodes.Select(n => n.GetValueAsString(true)));
            Assert.Equal("", paused.GetValueAsString(false));
        }

        [Fact]
        public void ColorNodeSetValueParsesTextAndAnnouncesEveryChange()
        {
            int modified = 0;
            Services.NodeModified += (s, e) => modified += e.Id == NodeModifiedEventArgs.EventId.Modified ? 1 : 0;
            GetColorNode node = ColorNode(PromptStatus.OK, Color.FromColorIndex(ColorMethod.ByAci, 1));

            // The text is parsed as RGB; the spaces around " 7 " are trimmed and it is read as
            // color index 7.
            node.SetValue("10,20,30");
            Assert.Equal("10,20,30", node.GetValueAsString(true));
            node.SetValue(" 7 ");
            Assert.Equal("7", node.GetValueAsString(true));
            Assert.ThrowsAny<Exception>(() => node.SetValue("blue"));
            Assert.Throws<ArgumentNullException>(() => node.SetValue(null));

            // The count is taken after all four calls, the two failing ones included, and comes to
            // four.
            Assert.Equal(4, modified);
        }

        [Fact]
        public void SuppressedMTextNodeKeepsTheTextsValuesAndReplaysThemAsANewMText()
        {
            MText original = FullMText();
            // IPEMODE 0 while the node is made gives MText_Suppressed; it is set back to 1 before
            // the replay.
            Application.SetSystemVariable("IPEMODE", 0);
            InPlaceEditMTextNode node = new InPlaceEditMTextNode(new IPEEventArgs(original, ExitStatus.MText));
            Application.SetSystemVariable("IPEMODE", 1);

            Assert.Equal(InPlaceEditNode.IPENodeType.MText_Suppressed, node.NodeType);
            Assert.Equal(InvokeStatus.OK, node.Invoke());

            // The replay adds one new MText that keeps the contents with their field code and
            // every listed property, leaves IPEMODE at 1 and writes nothing to the command line.
            MText made = (MText)CurrentSpace(Doc).Single();
            Assert.Equal("A %<\\AcVar Date>%", made.getMTextWithFieldCodes());
            foreach (string property in new[] { "Location", "TextHeight", "Rotation", "TextStyleName", "Width", "Attachment",
                "LineSpaceDistance", "LineSpacingFactor", "LineSpacingStyle", "FlowDirection", "Annotative", "ColumnType",
                "ColumnCount", "ColumnFlowReversed", "ColumnGutterWidth", "ColumnWidth", "ColumnAutoHeight", "Height", "BackgroundFill",
                "UseBackgroundColor", "BackgroundScaleFactor", "BackgroundFillColor" })
            {
                System.Reflection.PropertyInfo info = typeof(MText).GetProperty(property);
                Assert.Equal(info.GetValue(original), info.GetValue(made));
            }
            Assert.Equal((short)1, Application.GetSystemVariable("IPEMODE"));
            Assert.Empty(Lines);
        }

        [Fact]
        public void MTextNodeKeepsColumnAndBackgroundValuesOnlyWhenTheTextHasThem()
        {
            MText plain = FullMText();
            plain.ColumnType = ColumnType.NoColumns;
            plain.BackgroundFill = false;

            // With no columns and no fill, column count, height, fill color and scale factor are
            // stored as 1, 1.0, null and 1.0 instead of FullMText's values.
            Dictionary<string, string> bag = Bag(new InPlaceEditMTextNode(new IPEEventArgs(plain, ExitStatus.MText)));

            Assert.Equal(Stored(1), bag["m_columnCount"]);
            Assert.Equal(Stored(1.0), bag["m_height"]);
            Assert.Equal("null", bag["m_backgroundFillColor"]);
            Assert.Equal(Stored(1.0), bag["m_backgroundScaleFactor"]);
        }

        [Fact]
        public void EditedMTextIsHandedToTheEditorAndEndedWithAnEmptyInput()
        {
            InPlaceEditMTextNode node = new InPlaceEditMTextNode(new IPEEventArgs(FullMText(), ExitStatus.MTextEdited));

            // An edited MText hands its contents to the in-place-edit manager in macro mode 0,
            // sends one empty input line and adds no entity.
            node.Invoke();

            Assert.Equal("A %<\\AcVar Date>%", IPEEventManager.Instance().IPEString);
            Assert.Equal(0, IPEEventManager.Instance().IPEMacroMode);
            Assert.Equal(new[] { "" }, Lines);
            Assert.Empty(CurrentSpace(Doc));
        }

        [Fact]
        public void TextNodeKeepsPlainTextForNewTextAndReplaysItAsANewText()
        {
            DBText text = new DBText
            {
                TextString = "On %<\\AcVar Date>%", Position = new Point3d(1, 2, 0), AlignmentPoint = new Point3d(9, 9, 0),
                Height = 3, Rotation = 0.25, Justify = AttachmentPoint.BaseCenter, TextStyle = Doc.Database.Textstyle,
            };
            InPlaceEditTextNode created = new InPlaceEditTextNode(new IPEEventArgs(text, ExitStatus.ExtraTextCreated));
            InPlaceEditTextNode edited = new InPlaceEditTextNode(new IPEEventArgs(text, ExitStatus.Text));
            // Justify changes only after the first two nodes are made, showing that nodes keep the
            // values read at construction.
            text.Justify = AttachmentPoint.BaseLeft;
            InPlaceEditTextNode baseLeft = new InPlaceEditTextNode(new IPEEventArgs(text, ExitStatus.ExtraTextCreated));

            created.Invoke();
            edited.Invoke();
            baseLeft.Invoke();

            DBText[] made = CurrentSpace(Doc).Cast<DBText>().ToArray();
            // ExtraTextCreated replays as a new text with the field shown as "####" and the
            // recorded position, height, rotation, style, justification and alignment point.
            Assert.Equal("On ####", made[0].getTextWithFieldCodes());
            Assert.Equal(new object[] { new Point3d(1, 2, 0), 3.0, 0.25, "Standard", AttachmentPoint.BaseCenter, new Point3d(9, 9, 0) },
                new object[] { made[0].Position, made[0].Height, made[0].Rotation, made[0].TextStyleName, made[0].Justify, made[0].AlignmentPoint });
            // The second entity comes from the BaseLeft node, whose alignment point stays at the
            // origin; the Text node only types its contents on the command line.
            Assert.Equal(new Point3d(), made[1].AlignmentPoint);
            Assert.Equal(new[] { "On %<\\AcVar Date>%" }, Lines);
        }

        [Fact]
        public void InPlaceEditNodesRefuseAnEntityOfTheWrongType()
        {
            // Each node refuses the other's entity type with ArgumentException.
            Assert.Throws<ArgumentException>(() => new InPlaceEditTextNode(new IPEEventArgs(new MText(), ExitStatus.Text)));
            Assert.Throws<ArgumentException>(() => new InPlaceEditMTextNode(new IPEEventArgs(new DBText(), ExitStatus.MText)));
        }

        [Fact]
        public void NodesDoNotReplayWithoutADrawing()
        {
            // Both nodes are made while a drawing is open; once it is closed each returns Cancel,
            // an error dialog shows and nothing reaches the command line.
            InPlaceEditTextNode text = new InPlaceEditTextNode(new IPEEventArgs(new DBText { TextString = "t" }, ExitStatus.Text));
            GetColorNode color = ColorNode(PromptStatus.OK, "red");
            Doc.CloseAndDiscard();

            Assert.Equal(InvokeStatus.Cancel, text.Invoke());
            Assert.Equal(InvokeStatus.Cancel, color.Invoke());
            Assert.Equal("Playback cannot continue.", TaskDialog.LastShown.Arguments["Error"]);
            Assert.Empty(Lines);
        }

        [Fact]
        public void SelectionNodeReplaysItsModeInItsViewThenSwitchesBack()
        {
            SelectOperationEventArgs ea = new SelectOperationEventArgs { SelectionMode = SelectionMode.Box, IsAdding = false, IsSubSelection = true };
            ea.Points.Add(new Point3d(1, 1, 7));
            ea.Points.Add(new Point3d(5, 5, 7));
            SelectObjectsModeNode node = Selection(ea);
            // The view is moved after recording to centre 50,60 and height 20.
            ViewTableRecord view = Doc.Editor.GetCurrentView();
            view.CenterPoint = new Point2d(50, 60);
            view.Height = 20;
            Doc.Editor.SetCurrentView(view);

            Assert.Equal(InvokeStatus.OK, node.Invoke());

            // Replay sends the recorded modes, the window points, then _Add and _Object to switch
            // back; the view ends at centre 0,0 and height 10, not the one set after recording.
            Assert.Equal(new[] { "_Remove", "_Subobject", "_Window", "1,1,7", "5,5,7", "_Add", "_Object" }, Lines);
            Assert.Equal(new Point2d(0, 0), Doc.Editor.GetCurrentView().CenterPoint);
            Assert.Equal(10, Doc.Editor.GetCurrentView().Height);
            Assert.Equal("Box Window Remove SubObject #: 2", node.GetValueAsString(true));
            Assert.Equal("", node.GetValueAsString(false));
        }

        [Fact]
        public void SelectionStepsOfOtherKindsReplayOnlyWhatTheyNeed()
        {
            SelectOperationEventArgs pick = new SelectOperationEventArgs { SelectionMode = SelectionMode.Box, IsCrossingBox = true };
            pick.Points.Add(new Point3d(2, 3, 0));
            // A cancel and an undo selection each carry no points.
            SelectObjectsModeNode cancel = Selection(new SelectOperationEventArgs { IsCancel = true });
            SelectObjectsModeNode undo = Selection(new SelectOperationEventArgs { SelectionFlags = (int)SelectionFlags.Undone });

            Selection(pick).Invoke();
            cancel.Invoke();
            undo.Invoke();

            // A one-point crossing box replays only its point, a cancel sends *Cancel* and an undo
            // sends _Undo.
            Assert.Equal(new[] { "2,3,0", "*Cancel*", "_Undo" }, Lines);
            // Selection(pick) is called again, making a second node whose display text is read.
            Assert.Equal(new[] { "Box Pick Add Obj #: 1", "<Cancel>", "<Undo>" },
                new[] { Selection(pick), cancel, undo }.Select(n => n.GetValueAsString(true)));
        }

        public override void Dispose()
        {
            // Resets the static log so later tests do not write into this test's list.
            ProbeNode.Log = delegate { };
            base.Dispose();
        }
    }
}
