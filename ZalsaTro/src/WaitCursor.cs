using System;
using System.Windows.Forms;

namespace ZalsaTro {
	/// <summary>
	/// Shows the wait cursor until disposed, then puts the previous one back.
	/// </summary>
	public sealed class WaitCursor : IDisposable {
		private Cursor _Prev = Cursor.Current;

		public WaitCursor() {
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose() {
			Cursor.Current = _Prev;
		}
	}
}
