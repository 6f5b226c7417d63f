using System;
using System.Linq;
using ZalsaTro.Collections;

namespace ZalsaTro.Reflection {
	public static class TypeExt {
		public static string GetFullName(this Type type) {
			return type.GetFullName(true, true);
		}

		/// <summary>
		/// A C#-style name: nested types joined with '.', generic arguments spelled out, e.g.
		/// "System.Collections.Generic.Dictionary&lt;System.String, System.Int32&gt;".
		/// </summary>
		public static string GetFullName(this Type type, bool withNamespace, bool withGenericArgs) {
			if(type.HasElementType) {
				string suffix = type.IsArray ? "[" + new string(',', type.GetArrayRank() - 1) + "]" : type.IsByRef ? "&" : "*";
				return type.GetElementType().GetFullName(withNamespace, withGenericArgs) + suffix;
			}
			if(type.IsGenericParameter)
				return type.Name;

			string name = type.Name;
			int tick = name.IndexOf('`');
			if(tick >= 0)
				name = name.Substring(0, tick);
			if(type.IsNested)
				name = type.DeclaringType.GetFullName(withNamespace, false) + "." + name;
			else if(withNamespace && !string.IsNullOrEmpty(type.Namespace))
				name = type.Namespace + "." + name;

			if(withGenericArgs && type.IsGenericType) {
				// Arguments of enclosing generic types are listed here too, as the runtime keeps
				// them all on the nested type.
				name += "<" + type.GetGenericArguments().ToStringDelimited(", ", t => t.GetFullName(withNamespace, true)) + ">";
			}
			return name;
		}
	}
}
