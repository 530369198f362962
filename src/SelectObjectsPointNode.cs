/*
 * Records a point picked during object selection, together with the view center and height that
 * were current when the node was created, and persists both with the base point data. The three
 * public constructors capture the view through CommonCreation; one of them builds a duplicate from
 * a bare point for the pickfirst case. DiscardZ returns false, so the Z coordinate is kept. The
 * node is hidden from display.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PreviousInput;
using Ai = Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.MacroRecorder
{
    [Serializable()]

    class SelectObjectsPointNode : GetPointNode
    {
        Point2d m_viewCenter;
        Double m_viewHeight;

        public SelectObjectsPointNode(CommandLineMonitor monitor, GetInputEventArgs ea)
            : base(monitor, ea)
        {
            CommonCreation();
        }

        /// <summary>
        /// This is used by the pickfirst case to create a duplicate node for playback
        /// </summary>
        public SelectObjectsPointNode(CommandLineMonitor monitor, Point3d pt)
            : base(pt, true)
        {
            CommonCreation();
        }

        public SelectObjectsPointNode()
        {
            CommonCreation();
        }

        /// <summary>
        /// Reads the active view from the current document's editor and stores its height and
        /// center. These are exposed through ViewHeight and ViewCenter.
        /// </summary>
        void CommonCreation()
        {
            Document doc = Util.curDoc();

            ViewTableRecord vt = doc.Editor.GetCurrentView();
            m_viewHeight = vt.Height;
            m_viewCenter = vt.CenterPoint;
        } // CommonCreation

        // Serialize it
        protected SelectObjectsPointNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Base data first, then the two view fields under their own names as keys.
        /// </summary>
        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);

            BagExchangeDataHelper<double>("m_viewHeight", ref m_viewHeight, bSave);
            BagExchangeDataHelper<Point2d>("m_viewCenter", ref m_viewCenter, bSave);
        }

        /// <summary>
        /// False keeps the Z value of the recorded point.
        /// </summary>
        protected override bool DiscardZ()
        {
            return false;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
        public double ViewHeight
        {
            get
            {
                return m_viewHeight;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
        public Point2d ViewCenter
        {
            get
            {
                return m_viewCenter;
            }
        }

        /// <summary>
        /// Hidden from display.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    } // Class SelectObjectsPointNode
} // Namespace
