/*
 * Finds the highest installed version of an assembly in the global assembly cache through the
 * runtime's native COM enumeration interfaces. FindNewestVersion drops the version from the
 * requested name and has ReadCache collect the display name of every matching cache entry. It then
 * keeps the highest version among entries whose culture matches the request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalsaTro.GAC {

	public static class GACUtils {
		public static AssemblyName FindNewestVersion(string name) {
			AssemblyName an = new AssemblyName(name);
			// With no version in the name, the enumeration matches every version. Null is returned
			// when no entry survives the culture check.
			an.Version = null;
			List<string> asmList = ReadCache(an.FullName, ASM_CACHE_FLAGS.ASM_CACHE_GAC);
			AssemblyName anRes = null;
			CultureInfo reqCI = an.CultureInfo;
			foreach(string fn in asmList)
			{
				AssemblyName t = new AssemblyName(fn);
				if(CulturesEqual(reqCI, t.CultureInfo)) {
					if(anRes == null) {
						anRes = t;
					} else if(t.Version > anRes.Version) {
						anRes = t;
					}
				}
			}
			return anRes;
		}

		private static List<string> ReadCache(string name, ASM_CACHE_FLAGS flag) {
			List<string> arrList = new List<string>();
			IAssemblyEnum enumAssemblies;
			IAssemblyName nameDef = null;
			int hr;

			if(null != name)
			{
				hr = mscorwks.CreateAssemblyNameObject(out nameDef, name, 1,
					IntPtr.Zero);
				Marshal.ThrowExceptionForHR(hr);
			}
			
			hr = mscorwks.CreateAssemblyEnum(out enumAssemblies,  IntPtr.Zero, nameDef,
				(uint)flag, IntPtr.Zero);
			Marshal.ThrowExceptionForHR(hr);

			while(true) {
				hr = enumAssemblies.GetNextAssembly(IntPtr.Zero, out IAssemblyName nameObject, 0);
				Marshal.ThrowExceptionForHR(hr);
				// Failure codes already threw above, so a remaining nonzero success code means the
				// enumerator has no more assemblies.
				if(hr != 0) {
					break;
				}
				string displayName = GetDisplayName(nameObject, 0);
				if(null != displayName) arrList.Add(displayName);
			}

			return arrList;
		}

		private static string GetDisplayName(IAssemblyName aName, uint dwDisplayFlags) {
			uint cchBuffer = 0;
			// The first call, with a null buffer, only asks for the needed length. Zero means
			// there is no name; otherwise the second call fills a buffer of that size.
			aName.GetDisplayName(null, ref cchBuffer, dwDisplayFlags);
			if(cchBuffer == 0) return null;
			StringBuilder pDisplayName = new StringBuilder((int)cchBuffer);
			aName.GetDisplayName(pDisplayName, ref cchBuffer, dwDisplayFlags);
			return pDisplayName.ToString();
		}

		/// <summary>
		/// A missing or invariant requested culture accepts only neutral entries. Any other culture
		/// needs an exact non-invariant match, so a request for de never takes a neutral entry.
		/// </summary>
		private static bool CulturesEqual(CultureInfo refCI, CultureInfo defCI) {
			bool isDefCIInv = defCI.Equals(CultureInfo.InvariantCulture);
			if(refCI == null || refCI.Equals(CultureInfo.InvariantCulture)) {
				return isDefCIInv;
			}
			return !isDefCIInv && defCI.Equals(refCI);
		}

		class mscorwks {
			[DllImport("mscorwks.dll", CharSet = CharSet.Unicode)]
			public static extern int CreateAssemblyNameObject(
				out IAssemblyName ppEnum, string szAssemblyName, uint dwFlags, IntPtr pvReserved
			);

			[DllImport("mscorwks.dll")]
			public static extern int CreateAssemblyEnum(

				out IAssemblyEnum ppEnum,
				IntPtr pAppCtx,
				IAssemblyName pName,
				uint dwFlags,
				IntPtr pvReserved);
		}
	}
}
