/*
 * Managed handle on a native IFC user-data object, and the root owner of every set, property,
 * value and value-type wrapper created from it. Each child registers itself here. Disposing or
 * finalizing the root deletes the native object and then disposes every registered child. Public
 * accessors throw ObjectDisposedException once the handle is zero.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcProperties : IJsonSerializable, IDisposable, IJsonStringable
    {
        /// <summary>
        /// Holds strong references to every child wrapper, so children stay reachable as long as
        /// the root is. Entries are only ever added, never removed.
        /// </summary>
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        private IntPtr m_impl;

        /// <summary>
        /// Takes ownership of an existing native pointer, which is deleted on dispose just like one
        /// created by the public constructor.
        /// </summary>
        internal IfcProperties(IntPtr intPtr)
        {
            m_impl = intPtr;
        }

        public IfcProperties()
        {
            m_impl = SolveriaCommon.IFCUserData_Create();
        }

        ~IfcProperties()
        {
            DoDispose();
        }

        private void DoDispose()
        {
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.IFCUserData_Delete(m_impl);
                foreach (IDisposable disposable in disposables)
                {
                    disposable.Dispose();
                }
                // Zeroing the handle makes later DoDispose calls do nothing and makes CheckState
                // throw.
                m_impl = IntPtr.Zero;
            }
        }

        private void CheckState()
        {
            if (m_impl == IntPtr.Zero)
            {
                throw new ObjectDisposedException("IfcProperties");
            }
        }

        public bool HasProperty(string aSetName, string aPropertyName)
        {
            CheckState();
            return SolveriaCommon.IFCUserData_HasProperty(m_impl, aSetName, aPropertyName);
        }

        public IfcPropertySet GetPropertySet(string aSetName)
        {
            CheckState();
            return new IfcPropertySet(SolveriaCommon.IFCUserData_GetPropertySetByName(m_impl, aSetName), this);
        }

        public IfcPropertySet GetPropertySet(int aSetIndex)
        {
            CheckState();
            return new IfcPropertySet(SolveriaCommon.IFCUserData_GetPropertySet(m_impl, aSetIndex), this);
        }

        public int GetPropertySetsCount()
        {
            CheckState();
            return SolveriaCommon.IFCUserData_GetPropertySetsCount(m_impl);
        }

        public override string ToString()
        {
            // Returns a marker string instead of throwing once disposed.
            if (m_impl == IntPtr.Zero)
                return "<<Disposed>>";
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
            return SolveriaCommon.IFCUserData_ToJSON(m_impl);
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        internal void RegisterChild(IDisposable disposable)
        {
            disposables.Add(disposable);
        }
    }
}
