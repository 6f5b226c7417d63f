/*
 * Builds an XML error report from an exception chain. Reflection invocation wrappers are dropped,
 * and the remaining exceptions are listed innermost first. Each entry has its type name, message
 * and stack frames, with method, file and line where known.
 */
using ZalsaTro.Reflection;
using static ZalsaTro.Runtime.ProxyShimBuilder;
using ZalsaTro.Strings;
using ZalsaTro.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ZalsaTro {
	public static class ExceptionExt {
		public static IEnumerable<System.Exception> GetInnerExceptions(this System.Exception x) {
			for(; x != null; x = x.InnerException) {
				if(x is TargetInvocationException) {
					continue;
				}
				yield return x;
			}
		}

		public static XElement ToErrorXmlEl(this System.Exception exception) {
			// Reverse puts the innermost exception first, the same order that ErrorInfo keeps.
			XElement errorInfoElement =
				new XElement("errorInfo",
					new XElement("exceptions",
						exception.GetInnerExceptions().Reverse().Select(x =>
							new XElement("exception", 
								new XElement("type", x.GetType().GetFullName(true, true).ToSafeXmlText()),
								new XElement("msg", x.Message.ToSafeXmlText()),
								new XElement("stackFrames", new StackTrace(x, true).GetFrames().Select(f => CreateStackFrameElement(f)))
							)
						)
					)
				);

			return errorInfoElement;
		}

		private static XElement CreateStackFrameElement(StackFrame f) {
			MethodBase method = f.GetMethod();
			if(method == null || method.GetCustomAttribute<DebuggerHiddenAttribute>(true) != null) {
				// A null return adds no child in LINQ to XML, so hidden frames, and runtime wrapper
				// frames that have no method (Mono's), simply vanish from the output.
				return null;
			}

			string fMethod;
			// Methods that carry MethodTargetInfoAttribute are named by its proxy, interface and
			// method fields instead of by their declaring type.
			MethodTargetInfoAttribute mtia = method.GetCustomAttribute<MethodTargetInfoAttribute>(true);
			if(mtia != null) {
				fMethod = "{0}<{0}>::{0}".FormatF(mtia.proxyName, mtia.interfaceName, mtia.methodName);
			} else {
				fMethod = "{0}::{0}".FormatF(method.DeclaringType.GetFullName(true, true), method.Name);
			}

			string fileName = f.GetFileName();
			int line = f.GetFileLineNumber();

			return new XElement("stackFrame",
				new XAttribute("method", fMethod.ToSafeXmlText()),
				fileName.IsEmpty() ? null : new XAttribute("fileName", fileName.ToSafeXmlText()),
				line == 0 ? null : new XAttribute("line", line)
			);
		}
	}
}
