/*
 * Abstract base for macro nodes that record an in-place text edit. The constructor turns the
 * event's exit status into a node type and stores the exit status itself. An MText exit becomes
 * MText_Suppressed when IPEMODE is 0 at recording time. Subclasses then fill the string, point,
 * height, rotation and style name from the entity. BagExchangeData persists the shared fields.
 * PreInvokeImp hands the stored string and a macro mode to IPEEventManager before the subclass's
 * InvokeImp runs, and FindTextStyle turns a style name into an id for newly built entities.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable]
    internal abstract class InPlaceEditNode : CommonNode, IInPlaceEditNode, IInvokable, INode, IPausable
    {
        /// <summary>
        /// There is one value per exit status, plus MText_Suppressed for MText edits recorded while
        /// IPEMODE was 0. Subclasses branch on these values when replaying.
        /// </summary>
        public enum IPENodeType
        {
            None = 0,
            MText,
            Text,
            TextString,
            Table,
            MText_Suppressed,
            MTextEdited,
            ExtraTextCreated,
        }
        protected bool m_paused = false;
        protected IPENodeType m_type = IPENodeType.None;
        protected string m_inPlaceEditString = null;
        protected IPEEventArgs.IPEExitStatus m_exitStatus = IPEEventArgs.IPEExitStatus.None;
        protected int m_originalIPEMode = 1;
        protected Point3d m_pt = new Point3d();
        protected double m_textHeight = 0.0;
        protected double m_rotation = 0.0;
        protected string m_styleName = null;

        /// <summary>
        /// A null entity is rejected before the switch, so subclass constructors can read e.Entity
        /// after base(e) without a null check.
        /// </summary>
        public InPlaceEditNode(IPEEventArgs e)
        {
            if (e.Entity == null)
                throw new ArgumentNullException("e.Entity");

            switch (e.ExitStatus)
            {
            case IPEEventArgs.IPEExitStatus.Text:
                m_type = IPENodeType.Text;
                break;
            case IPEEventArgs.IPEExitStatus.MText:
                m_type = IPENodeType.MText;
                // IPEMODE is read as a short. A value of 0 at recording time marks the MText edit
                // as suppressed, and the MText node then replays it by building a new entity
                // instead of answering a command.
                if (((short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("IPEMODE")) == 0)
                    m_type = IPENodeType.MText_Suppressed;
                break;
            case IPEEventArgs.IPEExitStatus.TextString:
                m_type = IPENodeType.TextString;
                break;
            case IPEEventArgs.IPEExitStatus.Table:
                m_type = IPENodeType.Table;
                break;
            case IPEEventArgs.IPEExitStatus.MTextEdited:
                m_type = IPENodeType.MTextEdited;
                break;
            case IPEEventArgs.IPEExitStatus.ExtraTextCreated:
                m_type = IPENodeType.ExtraTextCreated;
                break;
            // Any unlisted exit status maps to None. m_exitStatus below still keeps the raw value.
            default:
                m_type = IPENodeType.None;
                break;
            }

            m_exitStatus = e.ExitStatus;
        }

        protected InPlaceEditNode(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
          )
          : base(info, context)
        {
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            this.BagExchangeDataHelper<bool>("m_paused", ref m_paused, bSave);
            this.BagExchangeDataHelper<IPENodeType>("m_type", ref m_type, bSave);
            this.BagExchangeDataHelper<String>("m_inPlaceEditString", ref m_inPlaceEditString, bSave);
            this.BagExchangeDataHelper<IPEEventArgs.IPEExitStatus>("m_exitStatus", ref m_exitStatus, bSave);
            this.BagExchangeDataHelper<int>("m_originalIPEMode", ref m_originalIPEMode, bSave);
            this.BagExchangeDataHelper<Point3d>("m_pt", ref m_pt, bSave);
            this.BagExchangeDataHelper<double>("m_textHeight", ref m_textHeight, bSave);
            this.BagExchangeDataHelper<double>("m_rotation", ref m_rotation, bSave);
        }

        /// <summary>
        /// CanPause is always true, so the Paused setter never throws for this class or its
        /// subclasses.
        /// </summary>
        public bool CanPause { get { return true; } }
        public bool Paused
        {
            get { return m_paused; }
            set
            {
                if (!CanPause)
                    throw new System.InvalidOperationException("Cannot pause");
                m_paused = value;
            }
        }

        public String InPlaceEditString { get { return m_inPlaceEditString; } }
        public IPEEventArgs.IPEExitStatus ExitStatus { get { return m_exitStatus; } }
        public IPENodeType NodeType { get { return m_type; } }
        public Point3d OriginalPoint { get { return m_pt; } }
        public double Height { get { return m_textHeight; } }
        public double Rotation { get { return m_rotation; } }
        public string StyleName { get { return m_styleName; } }

        /// <summary>
        /// When CanInvokeImp is false, an error dialog is shown and the method returns without
        /// calling the base PreInvokeImp.
        /// </summary>
        protected override void PreInvokeImp()
        {
            if (!CanInvokeImp)
            {
                RecorderServices.Instance().TaskDialogUtilities
                    .Error(true, LocalResources.CANNOT_CONTINUE_PLAYBACK);
                return;
            }

            // The recorded string is handed to the in-place editor before playback. The MText node
            // relies on this when it answers its command with only an empty argument.
            Autodesk.AutoCAD.Internal.Reactors.IPEEventManager.Instance().invokeSetIPEString(m_inPlaceEditString);
            // 0 == off, 1 == on (default when you start autocad), 2 == macro.
            IPEEventManager.Instance().invokeSetIPEMacroMode(Paused ? 2 : 1);
            base.PreInvokeImp();
        }

        /// <summary>
        /// This opens a read-only transaction on the current database and looks the name up in the
        /// text style table. A name that is absent yields db.Textstyle, the drawing's current
        /// style. Nothing is written, so the transaction is disposed without a commit.
        /// </summary>
        protected ObjectId FindTextStyle(String name)
        {
            Database db = Util.curDb();
            using (Transaction txn = db.TransactionManager.StartTransaction())
            using (TextStyleTable textstyleTable = (TextStyleTable)txn.GetObject(db.TextStyleTableId, OpenMode.ForRead))
            {
                if (textstyleTable.Has(name))
                    return textstyleTable[name];
                else
                    return db.Textstyle;
            }
        }
    }
}
