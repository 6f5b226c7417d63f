using System;
using Microsoft.Win32;

namespace ZalsaTro {
	/// <summary>
	/// A registry key named by path, "HKCR\.txt"; the key is opened on each read, so a missing
	/// one gives null values.
	/// </summary>
	public class RegKey {
		private RegistryKey _Hive;
		private string _Path;

		public RegKey(string path) {
			int i = path.IndexOf('\\');
			string hive = i < 0 ? path : path.Substring(0, i);
			_Path = i < 0 ? "" : path.Substring(i + 1);
			switch(hive.ToUpperInvariant()) {
			case "HKCR": _Hive = Registry.ClassesRoot; break;
			case "HKCU": _Hive = Registry.CurrentUser; break;
			case "HKLM": _Hive = Registry.LocalMachine; break;
			case "HKU": _Hive = Registry.Users; break;
			default: throw new ArgumentException("Unknown registry hive: " + hive, "path");
			}
		}

		private RegKey(RegistryKey hive, string path) {
			_Hive = hive;
			_Path = path;
		}

		/// <summary>
		/// The value as a string, or null; "" names the key's default value.
		/// </summary>
		public string this[string valueName] {
			get {
				using(RegistryKey key = _Hive.OpenSubKey(_Path)) {
					object v = key == null ? null : key.GetValue(valueName);
					return v == null ? null : v.ToString();
				}
			}
		}

		public RegKey SubKey(string name) {
			return new RegKey(_Hive, _Path.Length == 0 ? name : _Path + "\\" + name);
		}
	}
}
