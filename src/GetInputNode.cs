/*
 * Replays one input given at a prompt. A node built from a monitor event keeps the event's status
 * and value, and InvokeImp turns them into what is sent to the running command. Pausing comes
 * before every other case, then cancel, then Enter, then the stored value. The status, value and
 * pause flag go into the BaseNode bag under their field names.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.PreviousInput;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// An input given at a prompt: Enter, a cancel, typed text or a value. A paused node lets the
    /// user type the input again at playback.
    /// </summary>
    [Serializable]
    class GetInputNode : CommonNode, IPausable
    {
        protected object m_data;
        /// <summary>
        /// Field initializers run before the base deserializing constructor, so a file without
        /// m_status loads as OK.
        /// </summary>
        protected PromptStatus m_status = PromptStatus.OK;
        bool m_paused;

        public GetInputNode()
        {
        }

        /// <summary>
        /// The monitor is not read; only the event's status and value are kept.
        /// </summary>
        public GetInputNode(CommandLineMonitor monitor, GetInputEventArgs ea)
        {
            m_status = ea.Status;
            m_data = ea.Value;
        }

        /// <summary>
        /// Loading happens in the base constructor, whose call to the virtual BagExchangeData
        /// reaches the override below.
        /// </summary>
        protected GetInputNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            BagExchangeDataHelper<object>("m_data", ref m_data, bSave);
            BagExchangeDataHelper<PromptStatus>("m_status", ref m_status, bSave);
            BagExchangeDataHelper<bool>("m_paused", ref m_paused, bSave);
        }

        public bool IsEnter
        {
            get { return m_status == PromptStatus.None; }
        }

        public bool IsCancel
        {
            get { return m_status == PromptStatus.Cancel; }
        }

        public bool CanPause
        {
            get { return true; }
        }

        public bool Paused
        {
            get { return m_paused; }
            set { m_paused = value; }
        }

        public override bool IsEditable
        {
            get { return true; }
        }

        protected override InvokeStatus InvokeImp()
        {
            InvokeStatus invokeStatus = CheckCanInvoke();
            if (invokeStatus != InvokeStatus.OK)
                return invokeStatus;

            // A paused node sends the pause token so the user types the input, whatever was
            // recorded.
            if (Paused)
                CmdUtil.RunCommand(Editor.PauseToken);
            else if (IsCancel)
                CmdUtil.CancelCommand(this);
            else if (IsEnter)
                CmdUtil.RunCommand("");
            else
                CmdUtil.RunCommand(m_data);
            return invokeStatus;
        }

        public override string GetValueAsString(bool bForDisplay)
        {
            if (IsCancel)
                return "<Cancel>";
            // A paused node shows its recorded value for display but gives an empty string
            // otherwise.
            if (IsEnter || (Paused && !bForDisplay))
                return "";
            return Convert.ToString(m_data, CultureInfo.InvariantCulture);
        }

        public override void SetValue(object newValue)
        {
            // The status is left as it is, so a node recorded as Enter or cancel still replays as
            // one after it gets a new value.
            m_data = newValue;
            FireNodeModified(new NodeModifiedEventArgs(this, NodeModifiedEventArgs.EventId.Modified));
        }
    }
}
