/*
 * Wraps a raw window handle so Windows Forms can use it as an IWin32Window.
 */
using System;

namespace ZalsaTro {
    public class Win32Window : System.Windows.Forms.IWin32Window {
        private IntPtr _Handle;
        public IntPtr Handle { get { return _Handle; } }
        public Win32Window(IntPtr handle) {
            _Handle = handle;
        }
    }
}
