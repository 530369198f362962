/*
 * Records one selection-mode step of an object-selection prompt and replays it by sending the
 * matching selection keywords around its child point nodes. The constructor copies mode,
 * add/remove, subobject, crossing, cancel and undo from SelectOperationEventArgs. BagExchangeData
 * saves and restores these fields by name, and GetValueAsString builds a label from them. On
 * playback InvokeImp either cancels, undoes, or switches mode. It then zooms, runs the children,
 * and switches Remove back to Add and Subobject back to Object.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PreviousInput;
using Autodesk.AutoCAD.Runtime;
using Ai = Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// Hidden and not editable: Visible and IsEditable return false, and SetValue does nothing.
    /// </summary>
    [Serializable()]
    class SelectObjectsModeNode : GetInputNode
    {
        /// <summary>
        /// Drives which selection keyword InvokeImp sends.
        /// </summary>
        SelectionMode m_SelMode;
        /// <summary>
        /// False means the step was recorded in Remove mode; playback brackets the children with
        /// _Remove and _Add.
        /// </summary>
        bool m_isAdding;     // Add/Remove
        bool m_isSubSelection = false;
        bool m_isSinglePick;
        bool m_isCrossing;
        bool m_isCancelSelection;
        bool m_isUndo;

        /// <summary>
        /// The number of points recorded. It feeds the single-pick test and the display label.
        /// </summary>
        int m_OriginalPointCount;

        public SelectObjectsModeNode(CommandLineMonitor monitor, SelectOperationEventArgs ea)
        {
            m_SelMode = ea.SelectionMode;
            m_isAdding = ea.IsAdding;
            m_isSubSelection = ea.IsSubSelection;

            m_isCrossing = ea.IsCrossingBox;
            // Exactly one point counts as a single pick. For example, a Box with two points is a
            // window or crossing drag, not a pick.
            m_isSinglePick = (ea.Points.Count == 1);

            m_OriginalPointCount = ea.Points.Count;
            m_isCancelSelection = ea.IsCancel;

            // Bit test. It is true only when the Undone bit of SelectionFlags is set.
            m_isUndo = (ea.SelectionFlags & (int)SelectionFlags.Undone) == (int)SelectionFlags.Undone;
        }


        /// <summary>
        /// Returns an empty string when the text is not for display. Cancel and undo take priority
        /// over the mode label. For example, a Box with two points, crossing, adding and not
        /// subobject gives "Box Crossing Add Obj #: 2". With one point it gives "Box Pick Add Obj
        /// #: 1".
        /// </summary>
        public override string GetValueAsString(bool bForDisplay)
        {
            if (!bForDisplay)
                return "";
            if (m_isCancelSelection)
                return "<Cancel>";

            if (m_isUndo)
                return "<Undo>";

            return m_SelMode.ToString() +
                (m_SelMode == SelectionMode.Box ? m_isSinglePick ? " Pick" : (m_isCrossing ? " Crossing" : " Window") : "") +
                (m_isAdding ? " Add" : " Remove") + (m_isSubSelection ? " SubObject" : " Obj") +
                 " #: " + m_OriginalPointCount;
        }


        // Serialize it
        protected SelectObjectsModeNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// One method serves both directions, as chosen by bSave. The base data goes first, and
        /// each field uses its own name as its key.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            BagExchangeDataHelper<SelectionMode>("m_SelMode", ref m_SelMode, bSave);

            BagExchangeDataHelper<bool>("m_isAdding", ref m_isAdding, bSave);
            BagExchangeDataHelper<bool>("m_isSubSelection", ref m_isSubSelection, bSave);
            BagExchangeDataHelper<bool>("m_isSinglePick", ref m_isSinglePick, bSave);
            BagExchangeDataHelper<bool>("m_isCrossing", ref m_isCrossing, bSave);

            BagExchangeDataHelper<int>("m_OriginalPointCount", ref m_OriginalPointCount, bSave);
            BagExchangeDataHelper<bool>("m_isCancelSelection", ref m_isCancelSelection, bSave);
            BagExchangeDataHelper<bool>("m_isUndo", ref m_isUndo, bSave);
        }

        /// <summary>
        /// When we see this node for playback, we just reselect the objects
        /// Presumably based on selection modes, points in view, etc.
        /// </summary>
        protected override InvokeStatus InvokeImp()
        {
            // If CheckCanInvoke reports anything other than OK, playback stops here and that
            // status is returned.
            InvokeStatus invokeStatus = CheckCanInvoke();
            if (invokeStatus != InvokeStatus.OK)
            {
                return invokeStatus;
            }

            invokeStatus = InvokeStatus.OK;

            // The current document is used directly, with no null test.
            Document curDoc = Util.curDoc();
            Editor ed = curDoc.Editor;
 
            // A recorded cancel cancels the running command and returns OK without touching
            // selection modes or children.
            if (m_isCancelSelection)
            {
                CmdUtil.CancelCommand(this);
                return (invokeStatus);
            }

            // Prepare the environment before the actual selection set is made
            // We remove all selected jigs, but if we're in a pickfirst command, we should reinstate the select command
            if (Parent is IPickfirstNode 
                && !Ai.DebugUtil.Verify(Util.IsCurrentCommand(SelectObjectsNode.kAcMrSelect)))
            {
                //Relauch select command in interactive prompt
                CmdUtil.RunCommand(string.Format(System.Globalization.CultureInfo.InvariantCulture, "_.{0}", SelectObjectsNode.kAcMrSelect));
            }

            // Turn on undo, if needed, and return
            if (m_isUndo)
            {
                // Undo returns right after the keyword, so no mode keywords or child points are
                // replayed for this step.
                CmdUtil.RunCommand("_Undo");
                return (invokeStatus);
            }


            // Remove is switched on before the points and switched back with _Add after the
            // children succeed.
            if (!m_isAdding)  // default is adding.   
                CmdUtil.RunCommand("_Remove");

            // Subobject mode is switched on here and turned off with _Object after the children.
            if (m_isSubSelection) // default is not subselecting   
                CmdUtil.RunCommand("_Subobject");

            // A single-pick Box sends no keyword, so the child point acts as a plain pick. A
            // two-point Box sends _Crossing or _Window. Modes without a case send nothing.
            switch (m_SelMode)
            {
                case SelectionMode.Box:
                    if (!m_isSinglePick)
                        if (m_isCrossing)
                            CmdUtil.RunCommand("_Crossing");
                        else
                            CmdUtil.RunCommand("_Window");

                    break;
                case SelectionMode.Last:
                    CmdUtil.RunCommand("_Last");
                    break;
                case SelectionMode.Previous:
                    CmdUtil.RunCommand("_Previous");
                    break;
                case SelectionMode.All:
                    CmdUtil.RunCommand("_All");
                    break;
                case SelectionMode.WindowPolygon:
                    CmdUtil.RunCommand("_WPolygon");
                    break;
                case SelectionMode.CrossingPolygon:
                    CmdUtil.RunCommand("_CPolygon");
                    break;
                case SelectionMode.Fence:
                    CmdUtil.RunCommand("_Fence");
                    break;
                case SelectionMode.Crossing:
                    CmdUtil.RunCommand("_Crossing");
                    break;
                case SelectionMode.Window:
                    CmdUtil.RunCommand("_Window");
                    break;
                case SelectionMode.Group:
                    CmdUtil.RunCommand("_Group");
                    break;
            }

            // Adjusts the view before the child points are replayed.
            Util.ZoomForSelect(this);
            
            // Now invoke the points
            invokeStatus = InvokeChildren();
            // A non-OK status from the children is returned at once, before the _Add and _Object
            // keywords below are sent.
            if (invokeStatus != InvokeStatus.OK)   // Note, prompt opts are 'ignore undo' now   
            {
                return (invokeStatus);
            }

            if (!m_isAdding)  // default is adding.   
                CmdUtil.RunCommand("_Add");

            if (m_isSubSelection)
            {
                CmdUtil.RunCommand("_Object");
            }

            return (invokeStatus);
        }


        /// <summary>
        /// Null when there is no current document; otherwise the command line monitor for that
        /// document.
        /// </summary>
        protected CommandLineMonitor Monitor
        {
            get
            {
                Document doc = Util.curDoc();
                if (doc == null)
                    return null;

                return CommandLineMonitorServices.Instance().GetCommandLineMonitor(doc);
            }
        } // member Monitor



        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
        public override bool Visible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Exposes the recorded cancel flag to other code.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
        public bool IsCancelSelection
        {
            get
            {
                return m_isCancelSelection;
            }
        }


        /// <summary>
        /// Not editable, and SetValue below ignores any value it is given.
        /// </summary>
        public override bool IsEditable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts and discards the value.
        /// </summary>
        public override void SetValue(object newValue)
        {
            return;
        }
    } // Class SelectObjectsModeNode
} // Namespace
