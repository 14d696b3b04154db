/*
 * Two wrappers over native IFC data. IfcValue holds one property value, readable and writable as
 * string, real, integer, bool or logical. IfcValueType describes a value's IFC type, primitive
 * kind, unit and base type. Both follow the pattern of the other user-data wrappers: accessors
 * validate the handle first, child wrappers they create are registered with the root
 * IfcProperties, and Dispose or the finalizer deletes the native object once.
 */
using System;
using Newtonsoft.Json.Linq;

namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcValue : IJsonSerializable, IDisposable, IJsonStringable
    {
        /// <summary>
        /// Definition and DisplayString are read-only. StringValue, RealValue, IntValue, BoolValue
        /// and LogicalValue each write through a matching native setter.
        /// </summary>
        public string Definition
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetDefinition(GetImpl());
            }
        }
        public string DisplayString
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsDisplayString(GetImpl());
            }
        }
        /// <summary>
        /// The typed accessors are separate views of one native value. Which ones are meaningful
        /// depends on DataType, and nothing on the managed side converts or validates between them.
        /// </summary>
        public string StringValue
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsString(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataValue_SetValue(GetImpl(), value);
            }
        }
        public double RealValue
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsReal(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataValue_SetDoubleValue(GetImpl(), value);
            }
        }
        public long IntValue
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsInt(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataValue_SetIntValue(GetImpl(), value);
            }
        }
        public bool BoolValue
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsBool(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataValue_SetBoolValue(GetImpl(), value);
            }
        }
        /// <summary>
        /// Uses the three-state IfcLogicalValue, so unknown is a stored state distinct from false.
        /// </summary>
        public IfcLogicalValue LogicalValue
        {
            get
            {
                return SolveriaCommon.IFCUserDataValue_GetAsLogical(GetImpl());
            }
            set
            {
                SolveriaCommon.IFCUserDataValue_SetLogicalValue(GetImpl(), (int)value);
            }
        }
        public bool IsReferenced
        {
            get { return SolveriaCommon.IFCUserDataValue_IsReferenced(GetImpl()); }
        }
        /// <summary>
        /// Each read builds a new IfcValueType registered with the root, so reading DataType in a
        /// loop adds one child per read.
        /// </summary>
        public IfcValueType DataType
        {
            get { return new IfcValueType(SolveriaCommon.IFCUserDataValue_GetDataType(GetImpl()), m_parent); }
        }

        private IntPtr m_impl;
        private readonly IfcProperties m_parent;

        internal IfcValue(IntPtr intPtr, IfcProperties parent)
        {
            m_impl = intPtr;
            m_parent = parent;
            // Registration lets the root's disposal delete this value's native object too.
            parent.RegisterChild(this);
        }

        ~IfcValue()
        {
            DoDispose();
        }

        private void DoDispose()
        {
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.IFCUserDataValue_Delete(m_impl);
                m_impl = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Every property accessor of IfcValue goes through this check before touching native code.
        /// </summary>
        private IntPtr GetImpl()
        {
            CheckState();
            return m_impl;
        }

        private void CheckState()
        {
            if (m_impl == IntPtr.Zero)
            {
                throw new ObjectDisposedException("IfcValue");
            }
        }

        /// <summary>
        /// Returns a marker instead of throwing once disposed; otherwise it returns the native JSON
        /// text.
        /// </summary>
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
            // CheckState runs first, so asking a disposed value for JSON throws instead of
            // wrapping a zero handle.
            return new LazyJObject(this);
        }

        public string ToJsonString()
        {
            CheckState();
            return SolveriaCommon.IFCUserDataValue_ToJSON(m_impl);
        }

        /// <summary>
        /// Deletes only this value's native object. The root still holds a reference and will call
        /// DoDispose again, which then finds a zero handle and does nothing.
        /// </summary>
        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }
    }
            
    // For internal use only. May be removed in future release.
    public class IfcValueType : IJsonSerializable, IDisposable, IJsonStringable
    {
        /// <summary>
        /// Setting either IfcType or PrimitiveType rewrites both through SetType, reading the
        /// other's current value first. For example, assigning IfcType keeps the existing primitive
        /// kind. These setters discard SetType's bool result.
        /// </summary>
        public string IfcType
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetIfcType(GetImpl());
            }
            set
            {
                SetType(value, PrimitiveType);
            }
        }
        public IfcPrimitiveType PrimitiveType
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetPrimitiveTypeEnum(GetImpl());
            }
            set
            {
                SetType(IfcType, value);
            }
        }
        public string DisplayName
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetDisplayName(GetImpl());
            }
        }
        public string Definition
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetDefinition(GetImpl());
            }
        }
        public string UnitName
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetUnitName(GetImpl());
            }
        }
        public string Unit
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetUnit(GetImpl());
            }
        }
        public bool IsDerived
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_IsDerived(GetImpl());
            }
        }
        /// <summary>
        /// HasBaseType reports whether a base type is present, but BaseType itself does not consult
        /// it.
        /// </summary>
        public bool HasBaseType
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_HasBaseType(GetImpl());
            }
        }
        public IfcValueType BaseType
        {
            get
            {
                // Returns a fresh wrapper registered with the root on every read, like
                // IfcValue.DataType.
                return new IfcValueType(SolveriaCommon.IFCUserDataValueType_GetBaseType(GetImpl()), m_parent);
            }
        }
        public int ComplexComponentsCount
        {
            get
            {
                return SolveriaCommon.IFCUserDataValueType_GetComplexComponentsCount(GetImpl());
            }
        }

        private IntPtr m_impl;
        private readonly IfcProperties m_parent;

        /// <summary>
        /// Shares the root with whatever created it, so a whole chain of base-type wrappers is
        /// disposed with that root.
        /// </summary>
        internal IfcValueType(IntPtr intPtr, IfcProperties parent)
        {
            m_impl = intPtr;
            m_parent = parent;
            parent.RegisterChild(this);
        }

        ~IfcValueType()
        {
            DoDispose();
        }

        private void DoDispose()
        {
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.IFCUserDataValueType_Delete(m_impl);
                m_impl = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Every property getter of IfcValueType goes through here, so any access after disposal
        /// raises ObjectDisposedException naming IfcValueType.
        /// </summary>
        private IntPtr GetImpl()
        {
            CheckState();
            return m_impl;
        }

        private void CheckState()
        {
            if (m_impl == IntPtr.Zero)
            {
                throw new ObjectDisposedException("IfcValueType");
            }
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
            return SolveriaCommon.IFCUserDataValueType_ToJSON(m_impl);
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        public bool SetType(string ifcType, IfcPrimitiveType primitiveType)
        {
            // Passes the IFC type name and the primitive kind, converted with a string cast, to
            // native code, and returns the native call's bool result.
            return SolveriaCommon.IFCUserDataValueType_SetType(GetImpl(), ifcType, (string)primitiveType);
        }
    }
}
