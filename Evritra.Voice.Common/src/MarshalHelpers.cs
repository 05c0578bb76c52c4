/*
 * Thin generic wrappers over Marshal for sizes, field offsets and copying structures between
 * managed values and unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
	public static class MarshalHelpers
	{
		public static int SizeOf<T>()
		{
			return Marshal.SizeOf<T>();
		}

		public static IntPtr OffsetOf<T>(string fieldName)
		{
			return Marshal.OffsetOf<T>(fieldName);
		}

		public static T PtrToStructure<T>(IntPtr pointer)
		{
			return Marshal.PtrToStructure<T>(pointer);
		}

		/// <summary>
		/// The returned memory belongs to the caller and must be released with Marshal.FreeHGlobal;
		/// fDeleteOld is false because newly allocated memory holds no earlier structure to clean
		/// up.
		/// </summary>
		public static IntPtr StructureToPtr<T>(T obj)
		{
			IntPtr pstr = Marshal.AllocHGlobal(Marshal.SizeOf<T>(obj));
			Marshal.StructureToPtr(obj, pstr, false);
			return pstr;
		}
	}
}
