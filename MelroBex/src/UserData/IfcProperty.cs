/*
 * Wrapper over one native IFC property, read mostly through getters that pass the checked handle
 * to SolveriaCommon. Values and value types obtained from it are new wrappers registered with the
 * same root IfcProperties as this property, so the root's disposal reaches all of them. Disposing
 * deletes the native property and zeroes the handle.
 */
using System;
using Newtonsoft.Json.Linq;
namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcProperty : IJsonSerializable, IDisposable, IJsonStringable
    {
        /// <summary>
        /// Each read goes to native code and nothing is cached. GetImpl throws
        /// ObjectDisposedException after disposal.
        /// </summary>
        public string Name
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetName(GetImpl());
            }
        }

        public string DisplayName
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetDisplayName(GetImpl());
            }
        }

        public string Description
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetDescription(GetImpl());
            }
        }

        public IfcPropertyType Type
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetTypeEnum(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataProperty_SetPropertyType(GetImpl(), (int)value);
            }
        }

        public string ValueString
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetValueAsString(GetImpl());
            }
        }

        public string ValueDisplayString
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetValueAsDisplayString(GetImpl());
            }
        }

        public int ValuesCount
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_GetValuesCount(GetImpl());
            }
        }

        public bool IsCustom
        {
            get
            {
                return SolveriaCommon.IFCUserDataProperty_IsCustom(GetImpl());
            }
        }

        public enum ValueColumn
        {
            /// <summary>
            /// SingleValue and DefiningValue share column 0, so a single-valued property and the
            /// first column of a bounded one are read the same way. DefinedValue selects column 1.
            /// </summary>
            SingleValue = 0,
            DefiningValue = 0, // Values for bounded values
            DefinedValue = 1
        }

        private IntPtr m_impl;
        private readonly IfcProperties m_parent;

        internal IfcProperty(IntPtr intPtr, IfcProperties parent)
        {
            m_impl = intPtr;
            m_parent = parent;
            // Registering with the root lets the root dispose this wrapper. The reference the root
            // keeps also means this wrapper is not finalized while the root is alive.
            parent.RegisterChild(this);
        }

        ~IfcProperty()
        {
            DoDispose();
        }

        private void DoDispose()
        {
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.IFCUserDataProperty_Delete(m_impl);
                m_impl = IntPtr.Zero;
            }
        }

        public IfcValueType GetValueType(ValueColumn valueColumn = ValueColumn.SingleValue)
        {
            // Each call allocates a new IfcValueType registered with the root, so repeated calls
            // add children until the root is disposed.
            return new IfcValueType(SolveriaCommon.IFCUserDataProperty_GetValueType(m_impl, (int)valueColumn), m_parent);
        }

        public IfcValue GetValue(int aIndex = 0, ValueColumn valueColumn = ValueColumn.SingleValue)
        {
            // Like GetValueType, each call returns a fresh IfcValue registered with the root.
            // aIndex defaults to the first value and valueColumn to column 0.
            return new IfcValue(SolveriaCommon.IFCUserDataProperty_GetValue(m_impl, aIndex, (int)valueColumn), m_parent);
        }

        public JObject ToJson()
        {
            CheckState();
            return new LazyJObject(this);
        }

        public string ToJsonString()
        {
            CheckState();
            return SolveriaCommon.IFCUserDataProperty_ToJSON(m_impl);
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
                throw new ObjectDisposedException("IfcProperty");
            }
        }

        private IntPtr GetImpl()
        {
            CheckState();
            return m_impl;
        }
    }
}
