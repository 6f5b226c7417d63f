using System.Reflection;

namespace ZalsaTro {
	public static class ReflUtils {
		public static Assembly LoadAssembly(string name) {
			return Assembly.Load(name);
		}
	}
}
