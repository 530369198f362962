/*
 * Holds pieces of drawing state for a macro: each item reads a value from the host through Get and
 * writes it back through Set, keeping one copy taken while recording and one taken before
 * playback. GetAt and SetAs pick the copy by StateFlag, and HasChanged compares any two of them,
 * with Current meaning the live value. SysvarState is the item for one system variable, and the
 * two plain Serializable classes keep a view and a matrix as values that can go into a macro file.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// One piece of the drawing's state. The value read while recording is the override value,
    /// the one read before playback the original value; only the override value is stored.
    /// </summary>
    [Serializable]
    public abstract class BaseStateItem<T> : IStateItem, ISerializable where T : class
    {
        protected T m_overrideValue;
        T m_originalValue;

        protected BaseStateItem()
        {
        }

        protected BaseStateItem(T overrideValue, bool bForceDefault)
        {
            m_overrideValue = overrideValue;
        }

        /// <summary>
        /// Only the override value is read back, so a loaded item has a null original value until
        /// GetAt(Playback) runs.
        /// </summary>
        protected BaseStateItem(SerializationInfo info, StreamingContext context)
        {
            m_overrideValue = (T)info.GetValue("m_overrideValue", typeof(T));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_overrideValue", m_overrideValue, typeof(T));
        }

        public T OverrideValue
        {
            get { return m_overrideValue; }
        }

        public T OriginalValue
        {
            get { return m_originalValue; }
        }

        public abstract object Get();

        /// <summary>
        /// An item whose value cannot be set is only read.
        /// </summary>
        protected virtual void Set(object value)
        {
        }

        /// <summary>
        /// Current matches neither branch, so reading at Current changes neither stored value.
        /// </summary>
        public void GetAt(StateFlag flag)
        {
            if (flag == StateFlag.Recording)
                m_overrideValue = (T)Get();
            else if (flag == StateFlag.Playback)
                m_originalValue = (T)Get();
        }

        /// <summary>
        /// SetAs(Playback) writes back whatever GetAt(Playback) read, so GetAt must run first;
        /// SetAs(Current) does nothing.
        /// </summary>
        public void SetAs(StateFlag flag)
        {
            if (flag == StateFlag.Recording)
                Set(m_overrideValue);
            else if (flag == StateFlag.Playback)
                Set(m_originalValue);
        }

        /// <summary>
        /// The static object.Equals treats two nulls as equal and otherwise uses the value's own
        /// Equals. For example, HasChanged(Recording, Current) is false while the system variable
        /// still holds the recorded value.
        /// </summary>
        public virtual bool HasChanged(StateFlag s1, StateFlag s2)
        {
            return !Equals(ValueAt(s1), ValueAt(s2));
        }

        object ValueAt(StateFlag flag)
        {
            switch (flag)
            {
                case StateFlag.Recording:
                    return m_overrideValue;
                case StateFlag.Playback:
                    return m_originalValue;
                // Current, and any other flag, reads the live value from the host.
                default:
                    return Get();
            }
        }
    }

    /// <summary>
    /// The value of one of the host's system variables.
    /// </summary>
    [Serializable]
    public class SysvarState : BaseStateItem<object>
    {
        string m_sysvar;

        /// <summary>
        /// The override value stays null until GetAt(Recording) reads the variable.
        /// </summary>
        public SysvarState(string sysvar)
        {
            m_sysvar = sysvar;
        }

        protected SysvarState(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_sysvar = info.GetString("m_sysvar");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("m_sysvar", m_sysvar);
        }

        public string Sysvar
        {
            get { return m_sysvar; }
        }

        public override object Get()
        {
            return Acad.GetSystemVariable(m_sysvar);
        }

        protected override void Set(object value)
        {
            Acad.SetSystemVariable(m_sysvar, value);
        }
    }

    /// <summary>
    /// The center and size of a view.
    /// </summary>
    [Serializable]
    public class SerializableSlimView
    {
        Point2d m_center;
        double m_height;
        double m_width;

        public SerializableSlimView(ViewTableRecord view)
        {
            m_center = view.CenterPoint;
            m_height = view.Height;
            m_width = view.Width;
        }

        /// <summary>
        /// Puts these values into the view and makes it the current view.
        /// </summary>
        public void SetToView(ViewTableRecord view)
        {
            view.CenterPoint = m_center;
            view.Height = m_height;
            view.Width = m_width;
            // Needs a current document, and the passed view record is changed in place before it
            // becomes current.
            Util.curDoc().Editor.SetCurrentView(view);
        }
    }

    [Serializable]
    public class SerializableMatrix3d
    {
        double[] m_data;

        /// <summary>
        /// Kept as the matrix's double array; Data builds a new Matrix3d from it on every read.
        /// </summary>
        public SerializableMatrix3d(Matrix3d matrix)
        {
            m_data = matrix.ToArray();
        }

        public Matrix3d Data
        {
            get { return new Matrix3d(m_data); }
        }
    }
}
