/*
 * Implements module loading on Unix through the dynamic loader's dlopen, dlsym and dlclose. Failed
 * loads or lookups return zero, which LibraryManager.Load treats as failure.
 */
using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Core
{
	internal class UnixLibraryManager : LibraryManager
	{
		public override nint LoadModule(string FileName)
		{
			return NativeMethods.dlopen(FileName);
		}

		public override nint LoadMethod(nint Module, string ProcName)
		{
			return NativeMethods.dlsym(Module, ProcName);
		}

		public override bool FreeModule(nint Module)
		{
			// dlclose reports success with 0.
			return NativeMethods.dlclose(Module) == 0;
		}

		internal static class NativeMethods
		{
			/// <summary>
			/// Versioned file name of the dynamic-loading library.
			/// </summary>
			private const string LIB_DL = "libdl.so.2";

			//----------------------------------

			[DllImport(LIB_DL, EntryPoint = "dlopen")]
			public static extern nint dlopen(
				[MarshalAs(UnmanagedType.LPStr)] string FileName,
				int Flags = 0x2);

			/// <summary>
			/// The symbol name is marshalled as an ANSI string. A missing symbol yields zero.
			/// </summary>
			[DllImport(LIB_DL, EntryPoint = "dlsym")]
			public static extern nint dlsym(
				nint Module,
				[MarshalAs(UnmanagedType.LPStr)] string ProcName);

			[DllImport(LIB_DL, EntryPoint = "dlclose")]
			public static extern int dlclose(nint Module);
		}
	}
}
