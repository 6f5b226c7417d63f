using System.IO;
using System.Reflection;

namespace ZalsaTro {
	public static class ReflUtils {
		/// <summary>
		/// Null when no assembly of that name can be loaded.
		/// </summary>
		public static Assembly LoadAssembly(string name) {
			try {
				return Assembly.Load(name);
			} catch(IOException) {
				return null;
			}
		}
	}
}
