using System.Diagnostics;

namespace ZalsaTro {
	/// <summary>
	/// Debug trace of the places where the call context waits on a modal window.
	/// </summary>
	public static class CallCtxSuspendResumeDebug {
		public static void Add(string kind, string text) {
			Debug.WriteLine(text, kind);
		}
	}
}
