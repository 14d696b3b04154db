/*
 * Declares shared data shapes. A version struct marshals its date as a fixed-length inline string.
 * Two JSON interfaces are layered so that anything deserializable is also serializable, and a
 * third turns an object into a JSON string. A progress-window struct is byte-packed for Unicode
 * interop and its fields are set once, through its constructor.
 */
using System;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	/// <summary>
	/// Basic version info. Stays binary compatible.
	/// </summary>
	public struct BTVersion{
		public Int32 major;
		public Int32 minor;
		public Int32 build;

		/// <summary>
		/// ByValTStr with SizeConst 16 marshals the string inline as a fixed 16-character buffer
		/// instead of as a pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
		public string assemblyDate;
	}

	public interface IJsonDeSerializable : IJsonSerializable {
		void FromJson (JObject source);
	}

	public interface IJsonSerializable {
		JObject ToJson ();
	}

    public interface IJsonStringable
    {
        string ToJsonString();
    }

    /// <summary>
    /// Pack = 1 leaves no padding between fields, and the LPWStr fields travel as pointers to
    /// UTF-16 strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    struct ProgressWindowInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly String iTitle;
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly String iPhaseTitle;
        public readonly Int32 iPhases;
        public readonly double iPhaseMin;
        public readonly double iPhaseMax;
        public readonly double iPhaseValue;

        internal ProgressWindowInfo(string aTitle, string aPhaseTitle, int aPhases, double aMin, double aMax, double aValue)
        {
            iTitle = aTitle; iPhaseTitle = aPhaseTitle; iPhases = aPhases; iPhaseMin = aMin; iPhaseMax = aMax; iPhaseValue = aValue;
        }
    }
}
