/*
 * Records an in-place edit of a single-line DBText and replays it. The constructor stores the
 * plain TextString for ExtraTextCreated nodes and the text with field codes for every other type.
 * It also stores the position, height, rotation, style name, alignment point and justification.
 * Serialization adds the alignment point and justification to the base fields. On an unpaused
 * playback, an ExtraTextCreated node builds a new DBText and posts it, while every other type
 * passes the stored string to the running command. Child nodes run afterwards in both cases.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Reactors;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable]
    class InPlaceEditTextNode : InPlaceEditNode
    {
        // e.Entity is of type DBText.
        protected Point3d m_ptAlignment;
        /// <summary>
        /// This holds the DBText's Justify value, which shares the AttachmentPoint type.
        /// </summary>
        protected AttachmentPoint m_attachment;

        public InPlaceEditTextNode(IPEEventArgs e)
            : base(e)
        {
            DBText dbText = e.Entity as DBText;
            if (dbText == null)
                throw new ArgumentException("Unexpected type: " + e.Entity.GetType().FullName, "e.Entity");

            // Extra text is rebuilt from scratch, so the plain string is kept. An edited text
            // keeps its field codes.
            if (m_type == IPENodeType.ExtraTextCreated)
            {
                m_inPlaceEditString = dbText.TextString;
            }
            else
            {
                m_inPlaceEditString = dbText.getTextWithFieldCodes();
            }

            // m_exitStatus is set by the base class's constructor. Use IPEEventArgs.IPEExitStatus.
            m_pt = dbText.Position;
            m_textHeight = dbText.Height;
            m_rotation = dbText.Rotation;
            m_styleName = dbText.TextStyleName;

            m_ptAlignment = dbText.AlignmentPoint;
            m_attachment = dbText.Justify;
        }

        protected InPlaceEditTextNode(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
          )
          : base(info, context)
        {
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            this.BagExchangeDataHelper<AttachmentPoint>("m_attachment", ref m_attachment, bSave);
            this.BagExchangeDataHelper<Point3d>("m_ptAlignment", ref m_ptAlignment, bSave);
        }

        protected override InvokeStatus InvokeImp()
        {
            InvokeStatus canInvokeStatus = CheckCanInvoke();
            if (InvokeStatus.Success != canInvokeStatus)
                return canInvokeStatus;

            // Unlike the MText node, this method does not set IPEMODE inside the helper's scope.
            using (new Util.SysVarHelper<short>("IPEMODE"))
            {
                if (!Paused)
                {
                    if (m_type == IPENodeType.ExtraTextCreated)
                    {
                        //Create a new Text using the information from the original text.
                        DBText newDBText = new DBText();
                        newDBText.Position = m_pt;
                        newDBText.Height = m_textHeight;
                        newDBText.Rotation = m_rotation;
                        newDBText.TextString = m_inPlaceEditString;
                        newDBText.TextStyle = FindTextStyle(m_styleName);
                        newDBText.Justify = m_attachment;

                        // BaseLeft text is placed by Position alone. Every other justification
                        // also needs AlignmentPoint, so the stored point is written only in that
                        // case.
                        if (m_attachment != AttachmentPoint.BaseLeft)
                            newDBText.AlignmentPoint = m_ptAlignment;
                        
                        Util.PostEntityToDatabase(newDBText);
                        // 0 == off, 1 == on (default when you start autocad), 2 == macro.
                        IPEEventManager.Instance().invokeSetIPEMacroMode(0);

                    }
                    else
                    {
                        // Here the stored string, not an empty one, is passed as the command's
                        // argument.
                        CmdUtil.RunCommand(new object[] { m_inPlaceEditString });
                    }
                }

                return base.InvokeChildren();
            }
        }
        /// <summary>
        /// This returns the base class's full name, the same id the MText node reports.
        /// </summary>
        public override String NodeId { get { return typeof(InPlaceEditNode).FullName; } }
    }
}
