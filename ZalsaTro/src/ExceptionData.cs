/*
 * Serializable holder of one exception's type name, message and stack text.
 */
using System;

namespace ZalsaTro {
	[Serializable]
	public class ExceptionData {
		public string TypeName;
		public string Message;
		public string StackTrace;
	}
}
