/*
 * Wrapper over one native IFC property set obtained from IfcProperties. It gives the set's name,
 * display name and property count, an applicability test by entity name, and lookup of properties
 * by index or name. Properties it returns are registered with the root IfcProperties, not with the
 * set, so disposing the set leaves them alive while disposing the root reaches both.
 */
using System;
using Newtonsoft.Json.Linq;

namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcPropertySet : IJsonSerializable, IDisposable, IJsonStringable
    {
        private IntPtr m_impl;

        public string Name
        {
            get
            {
                return SolveriaCommon.IFCUserDataPropertySet_GetName(m_impl);
            }
        }

        public string DisplayName
        {
            get
            {
                return SolveriaCommon.IFCUserDataPropertySet_GetDisplayName(m_impl);
            }
        }

        public int PropertiesCount
        {
            get
            {
                return SolveriaCommon.IFCUserDataPropertySet_GetPropertiesCount(m_impl);
            }
        }

        private readonly IfcProperties m_parent;


        internal IfcPropertySet(IntPtr intPtr, IfcProperties parent)
        {
            m_impl = intPtr;
            m_parent = parent;
            // Registration with the root means the root's disposal also deletes this set's native
            // object.
            parent.RegisterChild(this);
        }

        ~IfcPropertySet()
        {
            DoDispose();
        }

        private void DoDispose()
        {
            // The zero check makes repeated calls from Dispose, the finalizer or the root do
            // nothing.
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.IFCUserDataPropertySet_Delete(m_impl);
                m_impl = IntPtr.Zero;
            }
        }

        public bool IsApplicableOnEntity(string entity)
        {
            CheckState();
            return SolveriaCommon.IFCUserDataPropertySet_IsApplicableOnEntity(m_impl, entity);
        }

        public bool HasProperty(string propertyName)
        {
            CheckState();
            return SolveriaCommon.IFCUserDataPropertySet_HasProperty(m_impl, propertyName);
        }
        public IfcProperty GetProperty(int index)
        {
            CheckState();
            // A new wrapper is created on every call, even for the same index. Each one owns its
            // own native handle and is registered with the root.
            return new IfcProperty(SolveriaCommon.IFCUserDataPropertySet_GetProperty(m_impl, index), m_parent);
        }
        public IfcProperty GetProperty(string propertyName)
        {
            CheckState();
            // Name-based counterpart of the index overload; HasProperty tests for the name
            // beforehand.
            return new IfcProperty(SolveriaCommon.IFCUserDataPropertySet_GetPropertyByName(m_impl, propertyName), m_parent);
        }

        public override string ToString()
        {
            if (m_impl == IntPtr.Zero)
            {
                return "<<Disposed>>";
            }
            else
                return ToJsonString();
        }

        public JObject ToJson()
        {
            CheckState();
            return new LazyJObject(this);
        }

        public string ToJsonString()
        {
            CheckState();
            return SolveriaCommon.IFCUserDataPropertySet_ToJSON(m_impl);
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        private void CheckState()
        {
            if (m_impl == IntPtr.Zero)
            {
                throw new ObjectDisposedException("IfcPropertySet");
            }
        }
    }
}
