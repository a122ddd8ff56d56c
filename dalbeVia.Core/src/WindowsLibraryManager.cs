/*
 * Implements module loading on Windows through kernel32's LoadLibrary, GetProcAddress and
 * FreeLibrary. A failed call returns zero, which LibraryManager.Load treats as failure.
 */
using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Core
{
	internal class WindowsLibraryManager : LibraryManager
	{
		public override nint LoadModule(string FileName)
		{
			return NativeMethods.LoadLibrary(FileName);
		}

		public override nint LoadMethod(nint Module, string ProcName)
		{
			return NativeMethods.GetProcAddress(Module, ProcName);
		}

		public override bool FreeModule(nint Module)
		{
			// FreeLibrary's nonzero result is marshalled to true on success.
			return NativeMethods.FreeLibrary(Module);
		}

		internal static class NativeMethods
		{
			/// <summary>
			/// All three entry points come from this system library.
			/// </summary>
			private const string LIB_KERNEL = "Kernel32.dll";

			//----------------------------------

			[DllImport(LIB_KERNEL, EntryPoint = "LoadLibrary")]
			public static extern nint LoadLibrary(
				[MarshalAs(UnmanagedType.LPStr)] string FileName);

			/// <summary>
			/// The procedure name is marshalled as an ANSI string, as GetProcAddress expects.
			/// </summary>
			[DllImport(LIB_KERNEL, EntryPoint = "GetProcAddress")]
			public static extern nint GetProcAddress(
				nint Module,
				[MarshalAs(UnmanagedType.LPStr)] string ProcName);

			[DllImport(LIB_KERNEL, EntryPoint = "FreeLibrary")]
			public static extern bool FreeLibrary(nint Module);
		}
	}
}
