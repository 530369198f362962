/*
 * Records a color answer to an AutoCAD color prompt, and replays, shows and edits that answer.
 * InvokeImp replays it by sending command-line input that fits the kind of color: a color book
 * name, an RGB true color or an index. GetValueAsString builds the matching text. SetValue stores
 * a new value, parsing text through ColorConverter when needed. Enter, cancel, text and paused
 * answers go to the base node.
 */
using System;
using Autodesk.AutoCAD.PreviousInput;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Autodesk.AutoCAD.MacroRecorder
{
    using Autodesk.AutoCAD.Internal;
    using Autodesk.AutoCAD.Colors;

    [Serializable]
    class GetColorNode : GetInputNode
    {
        public GetColorNode(CommandLineMonitor monitor, GetInputEventArgs ea) : base(monitor, ea)
        { }

        protected GetColorNode(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
        }

        override protected InvokeStatus InvokeImp()
        {
            // Any status other than OK from CheckCanInvoke stops replay before any input is sent.
            InvokeStatus invokeStatus = CheckCanInvoke();
            if (invokeStatus != InvokeStatus.OK)
                return invokeStatus;

            invokeStatus = InvokeStatus.OK;
            // Only a recorded Color object gets past this check to the branches below.
            if (IsEnter || IsCancel || m_data is string || Paused)
                return base.InvokeImp();

            Color color = m_data as Color;
            if (color.HasColorName)
            {
                // A book color is replayed as the _CO option followed by the book name and the
                // color name.
                CmdUtil.RunCommand("_CO", color.BookName, color.ColorName);
            }
            else if (color.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByColor)
            {
                // For example, red 255, green 128 and blue 0 becomes "255,128,0", which is sent
                // after the _T option.
                String sColor = color.Red.ToString() + "," + color.Green.ToString() + "," + color.Blue.ToString();
                CmdUtil.RunCommand("_T", sColor);
            }
            else
            {
                DebugUtil.Assert(color.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByAci);
                // An index color is sent as its number alone, with no option keyword.
                CmdUtil.RunCommand(color.ColorIndex.ToString());
            }
            return invokeStatus;
        }

        override public string GetValueAsString(bool bForDisplay)
        {
            // A paused answer still shows its recorded color when the text is for display.
            bool bPaused = Paused && !bForDisplay;
            if (IsEnter || IsCancel || m_data is string || bPaused)
                return base.GetValueAsString(bForDisplay);
            Color color = m_data as Color;
            if (color == null)
                throw new System.ArgumentNullException("color");
            if (color.HasColorName)
            {
                // Only the color name is returned here, without the book name that replay sends.
                return color.ColorName;
            }
            else if (color.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByColor)
            {
                return color.Red.ToString() + "," + color.Green.ToString() + "," + color.Blue.ToString();
            }
            DebugUtil.Assert(color.ColorMethod == Autodesk.AutoCAD.Colors.ColorMethod.ByAci);
            return color.ColorIndex.ToString();
        }

        override public void SetValue(object newValue)
        {
            try
            {
                if (newValue == null)
                    throw new System.ArgumentNullException("newValue");
                // The new value is stored as it is when nothing is stored yet or its type matches
                // the stored value, so only a value of another type is parsed.
                if (m_data == null || (m_data.GetType() == newValue.GetType()))
                {
                    m_data = newValue;
                    return;
                }
                String colorString = newValue.ToString().Trim();
                Autodesk.AutoCAD.Colors.ColorConverter colorConverter = new Autodesk.AutoCAD.Colors.ColorConverter();
                Autodesk.AutoCAD.Colors.Color colorObject = (Autodesk.AutoCAD.Colors.Color)colorConverter.ConvertFromString(colorString);
                if (colorObject == null)
                    throw new System.InvalidCastException();
                m_data = colorObject;
            }
            finally
            {
                // The event is raised in finally, so it fires even when newValue is null or fails
                // to parse.
                NodeModifiedEventArgs newEvent = new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified);
                FireNodeModified(newEvent);
            }
        }
    }
}
