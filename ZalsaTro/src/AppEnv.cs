using System;
using System.IO;

namespace ZalsaTro {
	public static class AppEnv {
		/// <summary>
		/// The program's folder.
		/// </summary>
		public static string StartupPath {
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		private static FileStream _InstanceLock;

		/// <summary>
		/// True for the first running copy, false while another process holds the lock of guid.
		/// The lock is a region lock on a file in the temp folder, which Mono shares between
		/// processes, unlike a named Mutex; it is held until the process ends.
		/// </summary>
		public static bool CheckApplicationInstance(string guid) {
			if(_InstanceLock != null)
				return true;
			FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), guid + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try {
				fs.Lock(0, 1);
			} catch(IOException) {
				fs.Dispose();
				return false;
			}
			_InstanceLock = fs;
			return true;
		}
	}
}
