/*
 * Decides how macro playback goes on after an error by asking the user through task dialogs and
 * returning an InvokeStatus. The constructor derives from the severity whether the error can be
 * skipped or fixed. Callers may then set a description, flags or status before calling HandleIt,
 * whose result is also kept in ReturnStatus.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class ErrorManager : IErrorHandler
    {
        protected bool m_bUserCanFix;
        protected bool m_bUserCanSkip;
        protected bool m_bBatchMode;
        protected ErrorType m_errorLevel;
        protected string m_sDescription;
        protected bool m_bShowCmdLineHistory = true;
        protected string m_sMacroName = "CURRENT_MACRO";
        protected InvokeStatus m_returnStatus = InvokeStatus.Cancel;

        /// <summary>
        /// Only ErrorType.Skippable enables the skip dialog and only ErrorType.UserCorrectable
        /// enables the fix dialog; a null or empty name keeps the default macro name.
        /// </summary>
        public ErrorManager(ErrorType errorLevel, string macroName)
        {
            m_errorLevel = errorLevel;
            m_bUserCanFix = (errorLevel == ErrorType.UserCorrectable);
            m_bUserCanSkip = (errorLevel == ErrorType.Skippable);

            if (!string.IsNullOrEmpty(macroName))
            {
                m_sMacroName = macroName;
            }
        }

        /// <summary>
        /// Starts from the stored status, which is Cancel unless changed, and overwrites it with
        /// each dialog's answer. If CanRequestUserAssistance is set true on a skippable error, both
        /// dialogs run and the second answer wins. With neither flag set, no dialog appears and the
        /// stored status is returned.
        /// </summary>
        public InvokeStatus HandleIt(bool bfromOPM)
        {
            if (m_bUserCanSkip)
            {
                // retrieve command line history only for display.
                List<string> historyList = new List<string>();
                if (m_bShowCmdLineHistory)
                {
                    // Up to five recent command lines are shown, and the description is appended
                    // as the last entry.
                    historyList = Utils.GetLastCommandLines(5, true);
                }

                if (!string.IsNullOrEmpty(m_sDescription))
                {
                    historyList.Add(m_sDescription);
                }

                TaskDialogUtil.PlaybackErrorChoice result = RecorderServices.Instance().TaskDialogUtilities.PlaybackError(true, m_sMacroName, historyList, bfromOPM);

                // Any other choice leaves the stored status, so by default it stays Cancel.
                if (result == TaskDialogUtil.PlaybackErrorChoice.ContinuePlayback)
                {
                    m_returnStatus = InvokeStatus.Continue;
                }
            }

            if (m_bUserCanFix)
            {
                TaskDialogUtil.NoObjectsSelectedChoice nos_choice = RecorderServices.Instance().TaskDialogUtilities.NoObjectsSelected(true);
                
                // StopPlayback and any unrecognized choice both map to Cancel.
                switch (nos_choice)
                {
                    case TaskDialogUtil.NoObjectsSelectedChoice.SelectAndContinue :
                        m_returnStatus = InvokeStatus.Interact;
                        break;
                    case TaskDialogUtil.NoObjectsSelectedChoice.ContinueWithoutSelect :
                        m_returnStatus = InvokeStatus.Continue;
                        break;
                    case TaskDialogUtil.NoObjectsSelectedChoice.StopPlayback :
                    default :
                        m_returnStatus = InvokeStatus.Cancel;
                        break;
                }
            }

            return m_returnStatus;
        }

        public bool BatchMacroProcessing
        {
            set { m_bBatchMode = value; }
        }

        public bool ShowCmdLineHistory
        {
            set { m_bShowCmdLineHistory = value; }
        }

        public string Description
        {
            get { return m_sDescription; }
            set
            {
                // A null or empty value is ignored, so an earlier description stays.
                if (!string.IsNullOrEmpty(value))
                {
                    m_sDescription = value;
                }
            }
        }

        public ErrorType Severity
        {
            get { return m_errorLevel; }
            // Changing severity later does not recompute the skip and fix flags set in the
            // constructor.
            set { m_errorLevel = value; }
        }

        public bool CanRequestUserAssistance
        {
            get { return m_bUserCanFix; }
            set { m_bUserCanFix = value; }
        }

        public InvokeStatus ReturnStatus
        {
            get
            {
                return m_returnStatus;
            }
            set
            {
                m_returnStatus = value;
            }
        }

        public int RequestUserAssistence
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }
}
