using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalsaTro.Strings {
	public static class StringExt {
		/// <summary>
		/// Every placeholder is written "{0}" and takes the next value in order, so "{0}: {0}"
		/// with "a" and "b" gives "a: b". Format items ("{0:x}", "{0,5}") and doubled braces work
		/// as in string.Format.
		/// </summary>
		public static string FormatF(this string format, params object[] args) {
			StringBuilder sb = new StringBuilder(format.Length + 8);
			int n = 0;
			for(int i=0; i<format.Length; i++) {
				char c = format[i];
				sb.Append(c);
				if(c == '{' && i + 1 < format.Length && format[i+1] == '{') {
					sb.Append(format[++i]);
				} else if(c == '{' && i + 2 < format.Length && format[i+1] == '0' && "}:,".IndexOf(format[i+2]) >= 0) {
					sb.Append(n++);
					i++;
				}
			}
			return string.Format(sb.ToString(), args);
		}

		public static bool IsEmpty(this string s) {
			return string.IsNullOrEmpty(s);
		}

		public static bool IsEmptyWS(this string s) {
			return string.IsNullOrWhiteSpace(s);
		}

		public static bool EqualsCI(this string s, string s2) {
			return string.Equals(s, s2, StringComparison.OrdinalIgnoreCase);
		}

		public static int ToInt(this string s, int defaultValue) {
			int v;
			return int.TryParse(s, out v) ? v : defaultValue;
		}

		/// <summary>
		/// Keeps at most max characters; a text that is cut ends in an ellipsis.
		/// </summary>
		public static string LeftEllipsis(this string s, int max) {
			if(s == null || s.Length <= max)
				return s;
			return s.Substring(0, max - 1) + "…";
		}

		public static bool RegexIsMatch(this string s, string pattern, RegexOptions options) {
			return Regex.IsMatch(s, pattern, options);
		}

		public static string RegexReplace(this string s, string pattern, string replacement) {
			return Regex.Replace(s, pattern, replacement);
		}

		public static string RegexReplace(this string s, string pattern, string replacement, RegexOptions options) {
			return Regex.Replace(s, pattern, replacement, options);
		}

		/// <summary>
		/// When s starts with prefix, rest gets s without it; otherwise rest is left as it is.
		/// </summary>
		public static bool HasPrefix(this string s, string prefix, ref string rest, bool ignoreCase) {
			if(s == null || !s.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
				return false;
			rest = s.Substring(prefix.Length);
			return true;
		}

		public static string[] Split2(this string s, char separator) {
			return s.Split(separator);
		}

		public static string[] Split2(this string s, string separator) {
			return s.Split(new[] { separator }, StringSplitOptions.None);
		}

		/// <summary>
		/// Like Split2, but null or "" gives no items.
		/// </summary>
		public static string[] Split3(this string s, string separator) {
			return s.IsEmpty() ? new string[0] : s.Split2(separator);
		}

		/// <summary>
		/// Splits the part of s from startIndex on; null or "" there gives no items.
		/// </summary>
		public static string[] Split3(this string s, char[] separators, int startIndex) {
			return s.IsEmpty() || startIndex >= s.Length ? new string[0] : s.Substring(startIndex).Split(separators);
		}

		/// <summary>
		/// The delimiter stands only between two non-empty parts: ("a", ".", "") gives "a".
		/// </summary>
		public static string ConcatDelimited(this string a, string delimiter, string b) {
			if(a.IsEmpty())
				return b ?? "";
			return b.IsEmpty() ? a : a + delimiter + b;
		}

		/// <summary>
		/// Appends a non-empty text, with the delimiter before it when sb already holds text.
		/// </summary>
		public static StringBuilder AddDelimNE(this StringBuilder sb, string delimiter, string text) {
			if(text.IsEmpty())
				return sb;
			if(sb.Length > 0)
				sb.Append(delimiter);
			return sb.Append(text);
		}
	}
}
