/*
 * Wraps a native handle to a collection of property sets and exposes it as an IEnumerable of
 * SolveriaPropertySet. The collection owns the handle and frees it once, through Dispose or the
 * finalizer. Enumeration walks the native list one set at a time: it fetches the first set, then
 * each following set from the one before it.
 */
using System;
using System.Collections.Generic;

namespace MelroBex.UserData
{
    public class SolveriaPropertySets : IDisposable, IEnumerable<SolveriaPropertySet>
    {
        /// <summary>
        /// Native collection handle; IntPtr.Zero means it has already been released.
        /// </summary>
        internal IntPtr m_impl;

        internal SolveriaPropertySets(IntPtr intPtr)
        {
            m_impl = intPtr;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Zeroing the handle after deleting it makes repeat Dispose calls do nothing.
            if (m_impl != IntPtr.Zero)
            {
                SolveriaCommon.SolveriaXMLPropertySets_Delete(m_impl);
                m_impl = IntPtr.Zero;
            }
        }

        ~SolveriaPropertySets()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private SolveriaPropertySet GetSet(string name)
        {
            return new SolveriaPropertySet(SolveriaCommon.SolveriaXMLPropertySets_GetSet(m_impl, name));
        }

        public IEnumerator<SolveriaPropertySet> GetEnumerator()
        {
            return new PropertySetEnumerator(m_impl);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public class PropertySetEnumerator : IEnumerator<SolveriaPropertySet>
        {
            readonly IntPtr m_intPtr;
            SolveriaPropertySet current;

            internal PropertySetEnumerator(IntPtr intPtr)
            {
                m_intPtr = intPtr;
            }

            public SolveriaPropertySet Current => current;

            object System.Collections.IEnumerator.Current => current;

            public void Dispose()
            {
                // Only the current set is released; the collection handle in m_intPtr belongs to
                // the outer collection.
                if (current != null)
                    current.Dispose();
            }

            public bool MoveNext()
            {
                // A null current means enumeration hasn't started, so the first call fetches the
                // first set through Reset.
                if (current == null)
                {
                    Reset();
                }

                else
                {
                    // The next handle is read from current's rootElement while current is still
                    // undisposed.
                    var intPtr = SolveriaCommon.SolveriaXMLPropertySets_NextSet(current.rootElement);
                    // Each advance disposes the previous set, so a set taken from Current must not
                    // be used after the next MoveNext.
                    current.Dispose();
                    if (intPtr == IntPtr.Zero)
                        current = null;
                    else
                        current = new SolveriaPropertySet(intPtr);
                }

                return current != null;
            }

            public void Reset()
            {
                if (current != null)
                    current.Dispose();
                // A zero handle means the collection is empty, so MoveNext returns false.
                var intPtr = SolveriaCommon.SolveriaXMLPropertySets_GetFirstSet(m_intPtr);
                if (intPtr == IntPtr.Zero)
                    current = null;
                else
                    current = new SolveriaPropertySet(intPtr);

            }
        }
    }
}
