/*
 * Extension methods on strings: the path group forwards to System.IO.Path, with PathCombine
 * returning its second argument when the receiver is empty, while UrlCombine joins a base URL and
 * a relative path with a single slash between them.
 */
using System;
using System.Text;
using System.IO;
using ZalsaTro;

namespace ZalsaTro.Strings {
    public class TwoStringParts {
        public String Part1, Part2;
    }

    public static class StringPathExt {
        #region Path methods
        /// <summary>
        /// Because Path.Combine is used, a rooted path2 replaces s rather than being appended to
        /// it.
        /// </summary>
        public static String PathCombine(this String s, String path2) {
            return (s.IsEmpty()) ?
                path2 : Path.Combine(s, path2.ToStringSafe());
        }

        public static String PathGetExtension(this String s) {
            return Path.GetExtension(s);
        }

        public static String PathGetDirectoryName(this String s) {
            return Path.GetDirectoryName(s);
        }

        public static String PathGetFileName(this String s) {
            return Path.GetFileName(s);
        }

        public static String PathGetFileNameWithoutExtension(this String s) {
            return Path.GetFileNameWithoutExtension(s);
        }

        public static String PathChangeExtension(this String s, String ext) {
            return Path.ChangeExtension(s, ext);
        }

        public static String PathGetFullPath(this String s) {
            return Path.GetFullPath(s);
        }
        #endregion
    }

    public static class StringUrlExt {
        #region url methods
        public const String PathDelimiter = "/";

        public static String UrlCombine(this String url, String path) {
            if (path.IsEmpty()) return url;
            if (path.StartsWith("/")) throw new ArgumentException("path must not start with '/'", "path");

            StringBuilder sb = new StringBuilder();
            sb.Append(url);
            if (!url.EndsWith("/")) sb.Append("/");
            sb.Append(path);
            return sb.ToString();
        }
        #endregion
    }
}
