/*
 * Wraps native XML elements as properties and walks them as .NET enumerables. SolveriaXMLProperty
 * reads one element's attributes and text, and PropertiesIterator starts at a first element
 * pointer and steps through next siblings. SolveriaXMLProperties deletes its native collection on
 * dispose or finalization and enumerates its unique properties, while SolveriaPropertySet
 * enumerates the child elements of one root element. The per-element wrappers hold bare pointers
 * and free nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelroBex.UserData
{
	public class SolveriaXMLProperty
	{
		/// <summary>
		/// Pointer into a native XML tree; this class never frees it.
		/// </summary>
		internal readonly IntPtr m_impl;

		public string Name { get => GetName(); }
		public string Value { get => GetValue(); }

		/// <summary>
		/// These attributes are read from native code on every access, not cached.
		/// </summary>
		public string Guid { get => GetAttribute("Guid"); }
		public string Unit { get => GetAttribute("Unit"); }
		public string ParameterType { get => GetAttribute("ParameterType"); }
		public string Description { get => GetAttribute("Description"); }

		internal SolveriaXMLProperty(IntPtr intPtr)
		{
			this.m_impl = intPtr;
		}

		public string GetAttribute(string name)
		{
			return SolveriaCommon.TiXmlElement_Attribute(m_impl, name);
		}

		public string GetName()
		{
			// Title wins and Name is used only when Title is empty; Title "" with Name "Width"
			// gives "Width".
			string s = GetAttribute("Title");
			if (s.Length == 0)
			{
				s = GetAttribute("Name");
			}
			return s;
		}

		public string GetValue()
		{
			return SolveriaCommon.TiXmlElement_TextValue(m_impl);
		}
	}

	internal class PropertiesIterator : IEnumerator<SolveriaXMLProperty>
	{
		private readonly IntPtr mFirstProperty;
		/// <summary>
		/// Null before the first MoveNext and again after the last element.
		/// </summary>
		private SolveriaXMLProperty mCurrent;

		internal PropertiesIterator(IntPtr solveriaXMLProperty)
		{
			this.mFirstProperty = solveriaXMLProperty;
		}

		public SolveriaXMLProperty Current => mCurrent;

		object System.Collections.IEnumerator.Current => mCurrent;

		public void Dispose()
		{

		}

		public bool MoveNext()
		{
			// After the first step, each call moves to the next sibling; with no sibling left,
			// mCurrent becomes null and the call returns false. One more MoveNext after that
			// starts over at the first element through Reset.
			if (mCurrent != null)
			{
				IntPtr next = SolveriaCommon.TiXmlElement_NextSibling(mCurrent.m_impl);
				if (next != IntPtr.Zero)
				{
					mCurrent = new SolveriaXMLProperty(next);
				}
				else
				{
					mCurrent = null;
				}
			}
			else
			{
				// Positions on the first element, or stays null when the first pointer is zero, so
				// an empty collection returns false at once.
				Reset();
			}
			return mCurrent != null;
		}

		public void Reset()
		{
			if (mFirstProperty == IntPtr.Zero)
			{
				mCurrent = null;
			}
			else
			{
				mCurrent = new SolveriaXMLProperty(mFirstProperty);
			}
		}
	}

	public class SolveriaXMLProperties : IJsonSerializable, IJsonStringable, IDisposable,
		IEnumerable<SolveriaXMLProperty>
	{
		/// <summary>
		/// Deleted by DoDispose; after that it is zero and CheckState throws.
		/// </summary>
		internal IntPtr m_impl;

		internal SolveriaXMLProperties(IntPtr intPtr)
		{
			this.m_impl = intPtr;
		}

		~SolveriaXMLProperties()
		{
			DoDispose();
		}
		public void Clear()
		{
			CheckState();
			SolveriaCommon.SolveriaXMLProperties_Clear(m_impl);
		}

		public string GetUniquePropertyValueOrDefault(string aPropertyName, string aDefaultValue = "")
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_GetUniquePropertyValueOrDefault(m_impl, aPropertyName, aDefaultValue);
		}

		public string GetUniquePropertyValue(string aPropertyName)
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_GetUniquePropertyValue(m_impl, aPropertyName);
		}

		public bool HasUniquePropertyValue(string aPropertyName)
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_HasUniquePropertyValue(m_impl, aPropertyName);
		}

		public bool SetUniquePropertyValue(string aPropertyName, string aValue)
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyValue(m_impl, aPropertyName, aValue);
		}

		public bool SetUniquePropertyBinaryValue(string aPropertyName, byte[] aValue)
		{
			CheckState();
			// aValue must not be null, since its Length is read here before the native call.
			return SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyCDataValue(m_impl, aPropertyName, aValue, aValue.Length);
		}

		public bool ClearUniqueProperty(string aPropertyName)
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_ClearUniqueProperty(m_impl, aPropertyName);
		}

		public JObject ToJson()
		{
			CheckState();
			return new LazyJObject(this);
		}

		public string ToJsonString()
		{
			CheckState();
			return SolveriaCommon.SolveriaXMLProperties_ToJson(m_impl);
		}

		public void Dispose()
		{
			DoDispose();
			GC.SuppressFinalize(this);
		}
		private void DoDispose()
		{
			if (m_impl != IntPtr.Zero)
			{
				SolveriaCommon.SolveriaXMLProperties_Delete(m_impl);
				m_impl = IntPtr.Zero;
			}
		}

		private void CheckState()
		{
			if (m_impl == IntPtr.Zero)
				throw new ObjectDisposedException(nameof(SolveriaXMLProperties));
		}

		public override string ToString()
		{
			// Returns a marker after disposal instead of throwing.
			if (m_impl == IntPtr.Zero)
				return "<<Disposed>>";
			return ToJsonString();
		}

		public IEnumerator<SolveriaXMLProperty> GetProperties()
		{
			// Each call builds a new iterator, so separate foreach loops start independently from
			// the first unique property.
			IntPtr first = SolveriaCommon.SolveriaXMLProperties_GetFirstUniqueProperty(m_impl);
			return new PropertiesIterator(first);
		}

		public IEnumerator<SolveriaXMLProperty> GetEnumerator()
		{
			return GetProperties();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetProperties();
		}
	}

	public class SolveriaPropertySet : IDisposable,
		IEnumerable<SolveriaXMLProperty>
	{
		/// <summary>
		/// Pointer to the set's root element: Name reads its Title attribute, Code its Name
		/// attribute and Guid its Guid attribute.
		/// </summary>
		internal readonly IntPtr rootElement;

		public string Name { get => GetName(); }

		public string Code { get => GetCode(); }

		public string Guid { get => GetGuid(); }

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		internal SolveriaPropertySet(IntPtr intPtr)
		{
			rootElement = intPtr;
		}

		/// <summary>
		/// Reads only Title, with no fallback to Name as SolveriaXMLProperty.GetName has.
		/// </summary>
		private string GetName()
		{
			return SolveriaCommon.TiXmlElement_Attribute(rootElement, "Title");
		}

		private string GetCode()
		{
			return SolveriaCommon.TiXmlElement_Attribute(rootElement, "Name");
		}

		private string GetGuid()
		{
			return SolveriaCommon.TiXmlElement_Attribute(rootElement, "Guid");
		}

		private IEnumerator<SolveriaXMLProperty> GetProperties()
		{
			// A set's properties are its root's child elements, visited in sibling order.
			IntPtr first = SolveriaCommon.TiXmlElement_FirstChildElement(rootElement);
			return new PropertiesIterator(first);
		}

		/// <summary>
		/// Only sets the flag; no native resource is released, and the class has no finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

		public IEnumerator<SolveriaXMLProperty> GetEnumerator()
		{
			return GetProperties();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetProperties();
		}
	}
}
