/*
 * Records an in-place edit of an MText entity as a serializable macro node and replays it later.
 * The constructor copies the edited MText's content with field codes, location, text height,
 * rotation, style name, width, attachment, line spacing, flow direction and annotative state into
 * fields. It copies column settings only when the MText has columns, and background settings only
 * when its background fill is on. BagExchangeData saves or restores these fields by name after the
 * base class's own fields. On playback, InvokeImp sets IPEMODE from the paused flag, then either
 * sends an empty argument to the running command or builds a new MText from the fields and posts
 * it to the database. It then sets the macro mode to 0 and runs the child nodes.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Reactors;
using Autodesk.AutoCAD.Colors;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable]
    internal class InPlaceEditMTextNode : InPlaceEditNode
    {
        // e.Entity is of type MText.
        protected double m_width = 0.0;
        protected AttachmentPoint m_attachment;
        protected double m_lineSpaceDistance = 0;
        protected double m_lineSpaceFactor;
        protected LineSpacingStyle m_lineSpaceStyle;
        protected FlowDirection m_flowDirection;
        protected AnnotativeStates m_annotativeState;
        // Column and Background properties.
        protected ColumnType m_columnType = ColumnType.NoColumns;
        /// <summary>
        /// These column defaults are what gets stored for an MText without columns, because the
        /// constructor only overwrites them when ColumnType is not NoColumns, and InvokeImp skips
        /// them on replay in that case.
        /// </summary>
        protected bool m_columnFlowReversed = false;
        protected double m_columnGutterWidth = 1.0;
        protected double m_columnWidth = 1.0;
        protected int m_columnCount = 1;
        /// <summary>
        /// This holds the column height. It is read from the MText only inside the column block, so
        /// it stays 1.0 for text without columns.
        /// </summary>
        protected double m_height = 1.0;
        protected bool m_columnAutoHeight = true;

        /// <summary>
        /// The background fields follow the same pattern as the columns: they are read and replayed
        /// only when the fill is on, so m_backgroundFillColor stays null otherwise.
        /// </summary>
        protected bool m_backgroundFill = false;
        protected bool m_useBackgroundColor = false;
        protected double m_backgroundScaleFactor = 1.0;
        protected Color m_backgroundFillColor = null;

        /// <summary>
        /// The base constructor runs first; it throws ArgumentNullException for a null entity and
        /// sets m_type and m_exitStatus. This constructor then throws ArgumentException when the
        /// entity is not an MText.
        /// </summary>
        public InPlaceEditMTextNode(IPEEventArgs e)
            : base(e)
        {
            MText mtext = e.Entity as MText;
            if (mtext == null)
                throw new ArgumentException("Unexpected type: " + e.Entity.GetType().FullName, "e.Entity");

            // getMTextWithFieldCodes keeps the formatting characters of the edited text.
            m_inPlaceEditString = mtext.getMTextWithFieldCodes();
            // m_exitStatus is set by the base class's constructor.
            m_pt = mtext.Location;
            m_textHeight = mtext.TextHeight;
            m_rotation = mtext.Rotation;
            m_styleName = mtext.TextStyleName;

            m_width = mtext.Width;
            m_attachment = mtext.Attachment;
            m_lineSpaceDistance = mtext.LineSpaceDistance;
            m_lineSpaceFactor = mtext.LineSpacingFactor;
            m_lineSpaceStyle = mtext.LineSpacingStyle;
            m_flowDirection = mtext.FlowDirection;
            // Annotative is read through the DBObject cast, and InvokeImp writes it back the same
            // way.
            m_annotativeState = ((DBObject)mtext).Annotative;
            m_columnType = mtext.ColumnType;
            // The column properties are copied only when the text has columns.
            if (m_columnType != ColumnType.NoColumns)
            {
                m_columnCount = mtext.ColumnCount;
                m_columnFlowReversed = mtext.ColumnFlowReversed;
                m_columnGutterWidth = mtext.ColumnGutterWidth;
                m_columnWidth = mtext.ColumnWidth;
                m_columnAutoHeight = mtext.ColumnAutoHeight;
                m_height = mtext.Height;
            }
            // The background properties are copied only when the fill is on, so the fill color is
            // never read from text without a fill.
            m_backgroundFill = mtext.BackgroundFill;
            if (m_backgroundFill)
            {
                m_useBackgroundColor = mtext.UseBackgroundColor;
                m_backgroundScaleFactor = mtext.BackgroundScaleFactor;
                m_backgroundFillColor = mtext.BackgroundFillColor;
            }
        }

        protected InPlaceEditMTextNode(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context
          )
          : base(info, context)
        {
        }

        /// <summary>
        /// The base fields are exchanged first, then each MText field under its own key. The same
        /// call serves saving (bSave true) and loading, so a key must stay identical in both
        /// directions. Column and background fields are exchanged even when unused, so their
        /// defaults round-trip.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            this.BagExchangeDataHelper<double>("m_width", ref m_width, bSave);
            this.BagExchangeDataHelper<AttachmentPoint>("m_attachment", ref m_attachment, bSave);
            this.BagExchangeDataHelper<double>("m_lineSpaceDistance", ref m_lineSpaceDistance, bSave);
            this.BagExchangeDataHelper<double>("m_lineSpaceFactor", ref m_lineSpaceFactor, bSave);
            this.BagExchangeDataHelper<LineSpacingStyle>("m_lineSpaceStyle", ref m_lineSpaceStyle, bSave);
            this.BagExchangeDataHelper<FlowDirection>("m_flowDirection", ref m_flowDirection, bSave);
            this.BagExchangeDataHelper<AnnotativeStates>("m_annotativeState", ref m_annotativeState, bSave);
            this.BagExchangeDataHelper<ColumnType>("m_columnType", ref m_columnType, bSave);
            this.BagExchangeDataHelper<Int32>("m_columnCount", ref m_columnCount, bSave);
            this.BagExchangeDataHelper<bool>("m_columnFlowReversed", ref m_columnFlowReversed, bSave);
            this.BagExchangeDataHelper<double>("m_columnGutterWidth", ref m_columnGutterWidth, bSave);
            this.BagExchangeDataHelper<double>("m_columnWidth", ref m_columnWidth, bSave);
            this.BagExchangeDataHelper<bool>("m_columnAutoHeight", ref m_columnAutoHeight, bSave);
            this.BagExchangeDataHelper<double>("m_height", ref m_height, bSave);
            this.BagExchangeDataHelper<bool>("m_backgroundFill", ref m_backgroundFill, bSave);
            this.BagExchangeDataHelper<bool>("m_useBackgroundColor", ref m_useBackgroundColor, bSave);
            this.BagExchangeDataHelper<double>("m_backgroundScaleFactor", ref m_backgroundScaleFactor, bSave);
            this.BagExchangeDataHelper<Color>("m_backgroundFillColor", ref m_backgroundFillColor, bSave);
        }

        /// <summary>
        /// The text to edit was already handed to the in-place editor by the base PreInvokeImp.
        /// This method only decides between answering the running command and creating a new
        /// entity.
        /// </summary>
        protected override InvokeStatus InvokeImp()
        {
            // A failed check returns its status without touching IPEMODE or running any child
            // node.
            InvokeStatus canInvokeStatus = CheckCanInvoke();
            if (InvokeStatus.Success != canInvokeStatus)
                return canInvokeStatus;

            // The IPEMODE change below is made inside this helper's using scope, so it is bound to
            // the block that ends after InvokeChildren.
            using (new Util.SysVarHelper<short>("IPEMODE"))
            {
                // IPEMODE becomes 1 when paused and 0 otherwise.
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("IPEMODE", Paused ? 1 : 0);

                if (!Paused)
                {
                    // For MText and MTextEdited types, the stored text reaches the editor through
                    // PreInvokeImp, so the running command receives only one empty argument.
                    if ((NodeType == IPENodeType.MText) || (NodeType == IPENodeType.MTextEdited))
                    {
                        CmdUtil.RunCommand(new object[] { "" });
                    }
                    else
                    {
                        // All other node types (Text, TextString, Table, MText_Suppressed,
                        // ExtraTextCreated, None) create a new MText, but only when the stored
                        // string is non-empty. With a null or empty string nothing is created.
                        if (!string.IsNullOrEmpty(InPlaceEditString))
                        {
                            //Create a new MText using the information from the original Mtext.
                            MText newMText = new MText();
                            newMText.Location = m_pt;
                            newMText.TextHeight = m_textHeight;
                            newMText.Rotation = m_rotation;
                            newMText.Contents = m_inPlaceEditString;
                            // If m_styleName is not found in the current drawing, FindTextStyle
                            // returns the drawing's current text style.
                            newMText.TextStyle = FindTextStyle(m_styleName);
                            newMText.Width = m_width;
                            newMText.Attachment = m_attachment;
                            newMText.LineSpaceDistance = m_lineSpaceDistance;
                            newMText.LineSpacingFactor = m_lineSpaceFactor;
                            newMText.LineSpacingStyle = m_lineSpaceStyle;
                            newMText.FlowDirection = m_flowDirection;
                            ((DBObject)newMText).Annotative = m_annotativeState;
                            
                            // Only initialize column properties if we have column type not no column.
                            if (m_columnType != ColumnType.NoColumns)
                            {
                                // ColumnType is set before the count, widths and height, matching
                                // the guard that skips all of them for NoColumns.
                                newMText.ColumnType = m_columnType;
                                newMText.ColumnCount = m_columnCount;
                                newMText.ColumnFlowReversed = m_columnFlowReversed;
                                newMText.ColumnGutterWidth = m_columnGutterWidth;
                                newMText.ColumnWidth = m_columnWidth;
                                newMText.ColumnAutoHeight = m_columnAutoHeight;
                                newMText.Height = m_height;
                            }
                            if (m_backgroundFill)
                            {
                                newMText.BackgroundFill = m_backgroundFill;
                                newMText.UseBackgroundColor = m_useBackgroundColor;
                                newMText.BackgroundFillColor = m_backgroundFillColor;
                                newMText.BackgroundScaleFactor = m_backgroundScaleFactor;
                            }

                            // The new entity is added only here. When paused, or when the string
                            // is empty, no entity is created.
                            Util.PostEntityToDatabase(newMText);
                        }
                    }
                }

                // 0 == off, 1 == on (default when you start autocad), 2 == macro.
                IPEEventManager.Instance().invokeSetIPEMacroMode(0);
                // The macro mode was reset to 0 just above on every path, including the paused
                // path and the path that creates nothing, before the child nodes run.
                return base.InvokeChildren();
            }
        }
        /// <summary>
        /// This returns the base class's full name, so the MText node and the text node report the
        /// same id.
        /// </summary>
        public override String NodeId { get { return typeof(InPlaceEditNode).FullName; } }
    }
}
