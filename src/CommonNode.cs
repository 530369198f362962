using System;
using System.Runtime.Serialization;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The base of the recorded steps and of the macro itself.
    /// </summary>
    [Serializable]
    public abstract class CommonNode : BaseNode
    {
        protected CommonNode()
        {
        }

        protected CommonNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
