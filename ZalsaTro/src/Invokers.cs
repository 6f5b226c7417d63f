using System;
using System.Threading;

namespace ZalsaTro {
	public static class SafeInvoker {
		/// <summary>
		/// Runs the action and swallows any exception it throws.
		/// </summary>
		public static void InvokeSafe(Action action) {
			try {
				action();
			} catch {
			}
		}
	}

	public static class AsyncInvoker {
		/// <summary>
		/// Runs the action on a pool thread; an exception there is unhandled and ends the process.
		/// </summary>
		public static void InvokeAsync(Action action) {
			ThreadPool.QueueUserWorkItem(state => action());
		}
	}
}
