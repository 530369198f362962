using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// The root of a macro: its children are the recorded steps, replayed in order.
    /// </summary>
    [Serializable]
    public class MacroNode : CommonNode, IMacroNode
    {
        public MacroNode()
        {
        }

        protected MacroNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Save(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, this);
        }
    }
}
