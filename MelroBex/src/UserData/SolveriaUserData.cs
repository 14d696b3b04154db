/*
 * Managed wrapper over a native user-data object that can be loaded from bytes, a string, another
 * instance or JSON, and serialized back. Instances made by the parameterless, byte and string
 * constructors own their handle and delete it on dispose, while one built from an IntPtr only
 * borrows it. Data operations check the handle first and throw ObjectDisposedException after
 * disposal. Properties, IFC properties and property sets come back as separate wrapper objects
 * around native pointers.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelroBex.UserData
{
	public class SolveriaUserData : IJsonSerializable, IJsonDeSerializable, IJsonStringable, IDisposable
	{
		internal IntPtr m_impl;
		/// <summary>
		/// True only when this instance created the native object; it decides whether DoDispose
		/// deletes it.
		/// </summary>
		bool m_ownedImpl;

		public SolveriaUserData()
		{
			m_impl = SolveriaCommon.SolveriaUserData_Create();
			m_ownedImpl = true;
		}

		/// <summary>
		/// Borrows the handle: m_ownedImpl stays false, so disposing this instance never deletes
		/// the native object.
		/// </summary>
		public SolveriaUserData(IntPtr aReference)
		{
			m_impl = aReference;
		}

		public SolveriaUserData(byte[] data)
		{
			m_impl = SolveriaCommon.SolveriaUserData_Create();
			m_ownedImpl = true;

			// A nonzero parse result makes the constructor throw, with the code in the message.
			int res = Set(data);

			if (res != 0)
				throw new Exception("Failed to parse user data with error: " + res);
		}

		public SolveriaUserData(string data)
		{
			m_impl = SolveriaCommon.SolveriaUserData_Create();
			m_ownedImpl = true;
			int res = Set(data);

			if (res != 0)
				throw new Exception("Failed to parse user data with error: " + res);
		}

		~SolveriaUserData()
		{
			DoDispose();
		}

		public int Set(byte[] data)
		{
			CheckState();

			// Null or empty input resets to the default state and reports 0 without calling the
			// parser.
			if (data == null || data.Length == 0)
			{
				MakeDefault();
				return 0;
			}

			return SolveriaCommon.SolveriaUserData_ReadFromMemory(m_impl, data, data.Length);
		}

		public int Set(SolveriaUserData data)
		{
			// Copies by serializing the source and parsing those bytes into this instance.
			return Set(data.Serialize());
		}

		void CheckState()
		{
			if (m_impl == IntPtr.Zero)
				throw new ObjectDisposedException(nameof(SolveriaUserData));
		}

		public int Set(string data)
		{
			return Set(data != null ? Encoding.UTF8.GetBytes(data) : null);
		}

		public string GetLastParseErrorMsg()
		{
			CheckState();
			return SolveriaCommon.SolveriaUserData_GetLastParseErrorMsg(m_impl);
		}

		public byte[] Serialize()
		{
			CheckState();

			// The first call with a null buffer returns the needed size, and the second fills the
			// array.
			int realSize = SolveriaCommon.SolveriaUserData_Serialize(m_impl, null, 0);
			var data = new byte[realSize];
			SolveriaCommon.SolveriaUserData_Serialize(m_impl, data, realSize);
			return data;
		}

		public bool IsDefault()
		{
			CheckState();
			return SolveriaCommon.SolveriaUserData_IsDefault(m_impl);
		}

		public void MakeDefault()
		{
			CheckState();
			SolveriaCommon.SolveriaUserData_MakeDefault(m_impl);
		}

		public SolveriaXMLProperties GetProperties()
		{
			CheckState();
			return new SolveriaXMLProperties(SolveriaCommon.SolveriaUserData_GetProperties(m_impl));
		}

		public IfcProperties GetIfcProperties()
		{
			CheckState();
			return new IfcProperties(SolveriaCommon.SolveriaUserData_GetIfcProperties(m_impl));
		}

		public SolveriaPropertySets GetPropertySets()
		{
			CheckState();
			return new SolveriaPropertySets(SolveriaCommon.SolveriaUserData_GetPropertySets(m_impl));
		}

		public void ClearData(string aDataName)
		{
			CheckState();
			SolveriaCommon.SolveriaUserData_ClearData(m_impl, aDataName);
		}

		public override string ToString()
		{
			// Returns a marker instead of throwing, so printing a disposed instance still works.
			if (m_impl == IntPtr.Zero)
				return "<<Disposed>>";
			byte[] data = Serialize();
			return Encoding.UTF8.GetString(data, 0, data.Length);
		}

		public JObject ToJson()
		{
			CheckState();
			return new LazyJObject(this);
		}

		public string ToJsonString()
		{
			CheckState();
			return SolveriaCommon.SolveriaUserData_ToJson(m_impl);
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
				// Borrowed handles are only cleared, never deleted.
				if (m_ownedImpl)
					SolveriaCommon.SolveriaUserData_Delete(m_impl);
				m_impl = IntPtr.Zero;
			}
		}

		public void FromJson(JObject jObject)
		{
			CheckState();
			// Compact text is passed to native code; a rejected one throws, as in the constructors.
			int res = SolveriaCommon.SolveriaUserData_FromJson(m_impl, jObject.ToString(Formatting.None));
			if (res != 0)
				throw new Exception("Failed to parse user data with error: " + res);
		}
	}
}
