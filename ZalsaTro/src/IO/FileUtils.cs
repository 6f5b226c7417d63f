/*
 * File helpers for code-page 1251 text files, folder creation, finding the shell's new-file
 * template for an extension, and unique temporary files. Unique names come from random hex
 * suffixes created with FileMode.CreateNew, which fails instead of overwriting. TmpFile deletes
 * its file on Dispose, and StringStreamer holds a string in a memory stream.
 */
using System;
using System.Text;
using System.IO;
using ZalsaTro.Strings;
using Microsoft.Win32;

namespace ZalsaTro.IO {
	public static class FileUtils {
		public static	 void SaveTextFile1251(string fileName, string s) {
			EnsureFileFolderExist(fileName);
			// Overwrites any existing file; its folder is created first.
			using(StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding(1251))) {
				sw.Write(s);
			}
		}

		public static string LoadTextFile1251(string fileName) {
			return File.ReadAllText(fileName, Encoding.GetEncoding(1251));
		}

		public static void EnsureFileWritable(string fileName) {
			if(!File.Exists(fileName))
				return;
			// Setting the attributes to Archive alone clears the read-only, hidden and system
			// flags.
			File.SetAttributes(fileName, FileAttributes.Archive);
		}

		public static void EnsureFileFolderExist(string fileName) {
			string folder = Path.GetDirectoryName(fileName);
			EnsureFolderExist(folder);
		}

		public static void EnsureFolderExist(string folder) {
			if(!folder.IsEmpty() && ! Directory.Exists(folder)) {
				Directory.CreateDirectory(folder);
			}
		}

		/// <summary>
		/// Returns null when the registry names no template. A named template that is in neither
		/// the user Templates folder nor the Windows ShellNew folder throws.
		/// </summary>
		public static string GetTemplateFileName(string ext) {
			string tfn = GetTemplateFileNameFromReg(ext);
			if(tfn == null)
				return null;
			string ftn = Environment.GetFolderPath(Environment.SpecialFolder.Templates).PathCombine(tfn);
			if(File.Exists(ftn))
				return ftn;

			if(Environment.OSVersion.Platform == PlatformID.Win32NT) {
				ftn = Environment.GetEnvironmentVariable("windir").PathCombine("ShellNew").PathCombine(tfn);
				if(File.Exists(ftn))
					return ftn;
			}
			throw new Exception(string.Format("Template file '{0}' not found", tfn));
		}

		private static string GetTemplateFileNameFromReg(string ext) {
			// The extension key's default value names a file-type key, whose ShellNew FileName is
			// tried first; after that comes the extension key's own ShellNew.
			RegKey regEntry = new RegKey("HKCR\\" + ext);
			string fileName = null;

			string key = regEntry[""];
			if(! key.IsEmpty())
				fileName = regEntry.SubKey(key).SubKey("ShellNew")["FileName"];

			return fileName == null ? regEntry.SubKey("ShellNew")["FileName"] : fileName;
		}

		private static Lazy<Random> _rnd = new Lazy<Random>();

		public static string CreateTmpFileWithUniqueName(string prefix, string ext) {
			return CreateTmpFileWithUniqueName(Path.GetTempPath(), prefix, ext, true);
		}

		public static string CreateTmpFileWithUniqueName(string path, string prefix, string ext, bool simpleFirst, int nDigits = 4, string delim = " ") {
			ext = ext.TrimStart('.');
			return CreateTmpFileWithUniqueName(nDigits, (suffix, first) => {
				// The first try may use the bare prefix, so prefix report and ext .txt give
				// report.txt before any name with a hex suffix after delim.
				string q = first && simpleFirst && ! prefix.IsEmpty() ? prefix : prefix.ConcatDelimited(delim, suffix);
				return path.PathCombine(q.ConcatDelimited(".", ext));
			});
		}


		public static string CreateTmpFileWithUniqueName(int nDigits, Func<string, bool, string> buildFileName) {
			if(nDigits < 1 || nDigits > 8)
				throw new ArgumentException("Value must be in range 1..8", nameof(nDigits));
			// Suffixes span 16 to the power nDigits values, so 4 digits give 0 to ffff. For 8
			// digits, 1 << 32 would wrap to 1 because shift counts are masked to five bits, so
			// int.MaxValue is used instead.
			int max = nDigits == 8
			? int.MaxValue
			: 1 << (nDigits * 4)
				;
			bool first = true;
			for(;;) {
				// Random values are used instead of a counter, so the loop keeps retrying until a
				// name is free and has no upper bound.
				// Random is not thread-safe, so concurrent callers take turns.
				int i;
				lock(_rnd) i = _rnd.Value.Next(max);
				string suffix = i.ToString("x").PadLeft(nDigits, '0');
				string fileName = buildFileName(suffix, first);
				first = false;

				if(File.Exists(fileName))
					continue;

				// DirectoryNotFoundException derives from IOException, so its own catch comes
				// first and rethrows, since a missing folder would fail for every name.
				try {
					FileStream fs = new FileStream(fileName, FileMode.CreateNew);
					fs.Close();
					return fileName;
				} catch(DirectoryNotFoundException) {
					throw;
				} catch(IOException) {
					// Only a name taken meanwhile is retried; any other failure would repeat.
					if(!File.Exists(fileName) && !Directory.Exists(fileName)) throw;
				}
			}
		}

		public static TmpFile CreateTmpFile(string prefix, string ext) {
			string fileName = CreateTmpFileWithUniqueName(prefix, ext);
			return new TmpFile(fileName);
		}

		public static void DeleteFileSafe(string fileName) {
			SafeInvoker.InvokeSafe(() => File.Delete(fileName));
		}
	}

	public sealed class TmpFile: IDisposable {
		private string _tmpFileName;
		public string Name { get { return _tmpFileName; } }

		public TmpFile(string tmpFileName) { _tmpFileName = tmpFileName; }

		/// <summary>
		/// Errors while deleting are ignored, and clearing the name makes a second Dispose do
		/// nothing.
		/// </summary>
		public void Dispose() {
			if(! _tmpFileName.IsEmpty()) {
				try {
					File.Delete(_tmpFileName);
				} catch {
				}
			}
			_tmpFileName = null;
		}
	}

	public class StringStreamer: IDisposable {
		private MemoryStream _Stream = new MemoryStream();
		public StringStreamer() { }

		public StringStreamer(string s) {
			// The writer is not disposed because that would close the memory stream. Rewinding
			// lets readers start at the text.
			StreamWriter sw = new StreamWriter(_Stream);
			sw.Write(s);
			sw.Flush();
			_Stream.Position = 0;
		}

		public void Dispose() {
			_Stream.Close();
		}

		public Stream Stream { get { return _Stream; } }

		/// <summary>
		/// Rewinds before reading and leaves the position at the end.
		/// </summary>
		public override string ToString() {
			_Stream.Position = 0;
			StreamReader sr = new StreamReader(_Stream, true);
			return sr.ReadToEnd();
		}
	}
}
