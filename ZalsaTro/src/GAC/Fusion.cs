using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalsaTro.GAC {
	/// <summary>
	/// Fusion's assembly name object, declared in its published method order up to
	/// GetDisplayName. Every method returns its HRESULT.
	/// </summary>
	[ComImport, Guid("CD193BC0-B4BC-11D2-9833-00C04FC31D2E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAssemblyName {
		[PreserveSig]
		int SetProperty(uint PropertyId, IntPtr pvProperty, uint cbProperty);
		[PreserveSig]
		int GetProperty(uint PropertyId, IntPtr pvProperty, ref uint pcbProperty);
		[PreserveSig]
		int Finalize();
		/// <summary>
		/// With a null buffer only pccDisplayName is set, to the length with the terminator.
		/// </summary>
		[PreserveSig]
		int GetDisplayName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder szDisplayName, ref uint pccDisplayName, uint dwDisplayFlags);
	}

	/// <summary>
	/// Fusion's enumerator of cached assemblies; GetNextAssembly returns 1 (S_FALSE) at the end.
	/// </summary>
	[ComImport, Guid("21B8916C-F28E-11D2-A473-00C04F8EF448"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAssemblyEnum {
		[PreserveSig]
		int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, uint dwFlags);
	}

	public enum ASM_CACHE_FLAGS {
		ASM_CACHE_GAC = 2
	}
}
