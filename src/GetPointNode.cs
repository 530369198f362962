using System;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// A point given at a prompt. It is sent in 2D unless DiscardZ says to keep its Z.
    /// </summary>
    [Serializable]
    class GetPointNode : GetInputNode
    {
        public GetPointNode()
        {
        }

        public GetPointNode(CommandLineMonitor monitor, GetInputEventArgs ea)
            : base(monitor, ea)
        {
        }

        /// <summary>
        /// Without a value the node is an Enter.
        /// </summary>
        public GetPointNode(Point3d pt, bool bHasValue)
        {
            if (bHasValue)
                m_data = pt;
            else
                m_status = Autodesk.AutoCAD.EditorInput.PromptStatus.None;
        }

        protected GetPointNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected virtual bool DiscardZ()
        {
            return true;
        }

        protected override InvokeStatus InvokeImp()
        {
            if (Paused || !(m_data is Point3d))
                return base.InvokeImp();

            InvokeStatus invokeStatus = CheckCanInvoke();
            if (invokeStatus != InvokeStatus.OK)
                return invokeStatus;

            Point3d pt = (Point3d)m_data;
            CmdUtil.RunCommand(DiscardZ() ? (object)new Point2d(pt.X, pt.Y) : pt);
            return invokeStatus;
        }
    }
}
