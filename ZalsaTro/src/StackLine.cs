/*
 * One parsed stack frame; GetLineText puts back an English at prefix when the source line had one.
 */
using System;
using System.Diagnostics;

namespace ZalsaTro {
	[Serializable]
	[DebuggerDisplay("{GetLineText()}")]
	public class StackLine {
		public bool IsSystem;
		public bool HasAtPrefix;
		public string LineText;

		public string GetLineText() {
			string s = HasAtPrefix ? "at " : "";
			return s + LineText;
		}
	}
}
