/*
 * Offers a timing API, but every constructor, Dispose, block marker and checkpoint has an empty
 * body, so calls do nothing.
 */
using System;

namespace ZalsaTro.Diagnostics
{
	public class StopWatch : IDisposable
	{
        public StopWatch(bool enabled) { }
		public StopWatch(string text) { }
		public void Dispose() { }

		public static void BlockStart(string blockName) { }
		public static void BlockEnd(string blockName) { }

		public static void CheckPoint() { }
		public static void CheckPoint(string text) { }
    }
}
