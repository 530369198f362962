using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Autodesk.AutoCAD.MacroRecorder
{
    /// <summary>
    /// A node of a macro. Each class puts its values into a bag under fixed keys
    /// (BagExchangeData); the bag is what a macro file stores, and a key missing on load leaves
    /// the field at its default.
    /// </summary>
    [Serializable]
    public abstract class BaseNode : INode, IInvokable, ISerializable, IDeserializationCallback
    {
        List<INode> m_children = new List<INode>();
        INode m_parent;
        INode[] m_loadedChildren;
        Dictionary<string, object> m_bag;

        protected BaseNode()
        {
        }

        protected BaseNode(SerializationInfo info, StreamingContext context)
        {
            m_bag = new Dictionary<string, object>();
            foreach (SerializationEntry entry in info)
            {
                m_bag[entry.Name] = entry.Value;
            }
            BagExchangeData(false);
            m_bag = null;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            m_bag = new Dictionary<string, object>();
            BagExchangeData(true);
            foreach (KeyValuePair<string, object> pair in m_bag)
            {
                info.AddValue(pair.Key, pair.Value);
            }
            m_bag = null;
        }

        /// <summary>
        /// The children of a loaded node are only complete once the whole file is read, so they
        /// are joined to it here.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            foreach (INode child in m_loadedChildren)
            {
                AddChild(child);
            }
            m_loadedChildren = null;
        }

        protected virtual void BagExchangeData(bool bSave)
        {
            INode[] children = m_children.ToArray();
            BagExchangeDataHelper<INode[]>("m_children", ref children, bSave);
            m_loadedChildren = bSave ? null : children;
        }

        protected void BagExchangeDataHelper<T>(string key, ref T value, bool bSave)
        {
            object stored;
            if (bSave)
            {
                m_bag[key] = value;
            }
            else if (m_bag.TryGetValue(key, out stored))
            {
                value = (T)stored;
            }
        }

        public static INode Load(Stream stream)
        {
            return new BinaryFormatter().Deserialize(stream) as INode;
        }

        public INode Parent
        {
            get { return m_parent; }
        }

        public IList<INode> Children
        {
            get { return m_children.AsReadOnly(); }
        }

        public void AddChild(INode child)
        {
            m_children.Add(child);
            ((BaseNode)child).m_parent = this;
        }

        public bool RemoveChild(INode child)
        {
            if (!m_children.Remove(child))
                return false;
            ((BaseNode)child).m_parent = null;
            return true;
        }

        public virtual String NodeId
        {
            get { return GetType().FullName; }
        }

        public virtual bool Visible
        {
            get { return true; }
        }

        public virtual bool IsEditable
        {
            get { return false; }
        }

        public virtual string GetValueAsString(bool bForDisplay)
        {
            return String.Empty;
        }

        public virtual void SetValue(object newValue)
        {
        }

        public InvokeStatus Invoke()
        {
            PreInvokeImp();
            return InvokeImp();
        }

        protected virtual void PreInvokeImp()
        {
        }

        protected virtual InvokeStatus InvokeImp()
        {
            return InvokeChildren();
        }

        /// <summary>
        /// A node replays into the current drawing, so it cannot run without one.
        /// </summary>
        protected virtual bool CanInvokeImp
        {
            get { return Util.curDoc() != null; }
        }

        protected InvokeStatus CheckCanInvoke()
        {
            return CanInvokeImp ? InvokeStatus.OK : InvokeStatus.Cancel;
        }

        /// <summary>
        /// Runs the children in order and stops at the first that does not give OK.
        /// </summary>
        protected InvokeStatus InvokeChildren()
        {
            foreach (INode child in m_children)
            {
                IInvokable invokable = child as IInvokable;
                InvokeStatus status = invokable == null ? InvokeStatus.OK : invokable.Invoke();
                if (status != InvokeStatus.OK)
                    return status;
            }
            return InvokeStatus.OK;
        }

        protected void FireNodeModified(NodeModifiedEventArgs ea)
        {
            ((RecorderServices)RecorderServices.Instance()).FireNodeModified(this, ea);
        }
    }
}
