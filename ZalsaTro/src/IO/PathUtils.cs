#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.IO;

using ZalsaTro.Strings;
using ZalsaTro.Collections;
#endregion

namespace ZalsaTro.IO {
    public static class PathUtils {
        public static string GetRelativePath(string fileName, string baseDir) {
            var dir1 = Path.GetDirectoryName(fileName);
            var shortFileName = Path.GetFileName(fileName);
            var relativeDir = GetRelativeFolder(dir1, baseDir);
            return relativeDir.PathCombine(shortFileName);
        }

        public static string GetRelativeFolder(string srcDir, string baseDir) {
            var ch = Path.DirectorySeparatorChar;
            var separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var rootSrcDir = Path.GetPathRoot(srcDir);
            var rootBaseDir = Path.GetPathRoot(baseDir);

            // Roots are compared case-insensitively. If they differ, no relative form exists and
            // srcDir is returned unchanged.
            if (rootSrcDir.EqualsCI(rootBaseDir)) {
                var rootLen = rootSrcDir.Length;

                // filter out '', because of possible multiple separators in a row
                var srcDirParts = from s in srcDir.Split3(separators, rootLen)
                                  where !s.IsEmpty()
                                  select s;
                // filter out '', because of possible multiple separators in a row
                var baseDirParts = from s in baseDir.Split3(separators, rootLen)
                                   where !s.IsEmpty()
                                   select s;
                var sb = new StringBuilder();

                using (var se = srcDirParts.GetEnumerator())
                using (var be = baseDirParts.GetEnumerator()) {
                    var sm = false;
                    var bm = false;

                    // Both enumerators advance together. The loop stops when one runs out before
                    // the other, both run out, or parts differ. On a mismatch, both Current values
                    // are still unconsumed, so the loops below pick them up.
                    while ((sm = se.MoveNext()) == (bm = be.MoveNext())) {
                        if (sm) {
                            // Parts are compared as literal text, so a ".." would match wrongly;
                            // it is rejected instead.
                            validatePathPart(se.Current); // should not be '..'
                            validatePathPart(be.Current); // should not be '..'
                            if (!se.Current.EqualsCI(be.Current))
                                break;
                        } else
                            break;
                    }
                    // Each base part left over, including the mismatching one, becomes one "..".
                    // Example: src C:\a\b\c with base C:\a\d gives "..\b\c".
                    while (bm) {
                        validatePathPart(be.Current); // should not be '..'
                        sb.AddDelimNE(ch.ToString(), "..");
                        bm = be.MoveNext();
                    }
                    // The remaining src parts, starting with the mismatching one, are appended
                    // after the ".." steps.
                    while (sm) {
                        validatePathPart(se.Current); // should not be '..'
                        sb.AddDelimNE(ch.ToString(), se.Current);
                        sm = se.MoveNext();
                    }
                    // This is empty when both folders are the same.
                    return sb.ToString();
                }
            }
            return srcDir;
        }

        private static void validatePathPart(string part) {
            if (part == "..")
                throw new ArgumentException("Path must not contain '..' sequence.");
        }

        public static string CombinePaths(string fileName, string baseDir) {
            var ch = Path.DirectorySeparatorChar;

            // A rooted fileName ignores baseDir entirely.
            if (Path.IsPathRooted(fileName))
                return fileName;

            var root =
                String.IsNullOrEmpty(baseDir) ?
                    "" :
                    Path.GetPathRoot(baseDir);

            // The root and the separators at both ends are cut off so that baseDir splits into
            // plain folder names. The root is added back in front when the path is rebuilt.
            baseDir = (baseDir ?? "").Substring(root.Length).Trim(ch);

            var dir1 = Path.GetDirectoryName(fileName);
            var parts1 = dir1.Split2(ch);
            var parts2 = baseDir.Split2(ch);
            var level = 0;

            // Every ".." in the file's folder cancels one trailing part of baseDir.
            for (var i = 0; i < parts1.Length; i++)
                if (parts1[i] == "..")
                    level++;

            // There are more ".." steps than baseDir has folders, so the path would climb above
            // the root.
            if (level > parts2.Length)
                throw new DirectoryNotFoundException();

            var dirSepStr = ch.ToString();
            // Example: base C:\x\y\z with file ..\..\q\f.txt has level 2. dir2 is "x" and dir3 is
            // "q", giving C:\x\q\f.txt.
            var dir2 = String.Join(dirSepStr, parts2, 0, parts2.Length - level);
            var dir3 = String.Join(dirSepStr, parts1, level, parts1.Length - level);
            var path = root.PathCombine(dir2).PathCombine(dir3).PathCombine(Path.GetFileName(fileName));

            return path;
        }

        public static string GetFullPathName(string fn) {
            return GetFullPathName(fn, null);
        }

        public static string GetFullPathName(string fn, string defaultPath) {
            // Empty input is returned as is rather than passed to Path.GetFullPath.
            if (fn.IsEmpty())
                return fn;
            // A relative fn is resolved against defaultPath when one is given. Otherwise
            // Path.GetFullPath resolves it against the current directory.
            var str = Path.IsPathRooted(fn) || defaultPath.IsEmpty() ?
                          fn :
                      defaultPath.PathCombine(fn);

            return Path.GetFullPath(str);
        }


        /// <summary>
        /// Replaces all characters that are not allowed in file names with '_'.
        /// Uses Path.GetInvalidFileNameChars().
        /// </summary>
        public static string GetValidFileName(this string fname) {
            if (fname.IsEmpty())
                return fname;

            return fname._ReplaceInvalidChars(Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Replaces all characters that are not allowed in file or folder names with '_'.
        /// Uses Path.GetInvalidPathChars().
        /// </summary>
        /// <param name="path">Path string to check. Method is not supposed to receive file names. For that, use <see cref="GetValidFileName(string)"/></param>
        public static string GetValidPathName(this string path) {
            if (path.IsEmpty())
                return path;

            return path._ReplaceInvalidChars(Path.GetInvalidPathChars());
        }

        private static string _ReplaceInvalidChars(this string fname, char[] invalidChars) {
            var fn = new StringBuilder();
            // The input is trimmed first, so leading and trailing whitespace is dropped. After
            // that, each invalid char becomes exactly one '_'.
            var str = fname.Trim();

            for (var i = 0; i < str.Length; i++) {
                var ch = str[i];
                if (invalidChars.Exists(ch1 => ch1 == ch))
                    fn.Append('_');
                else
                    fn.Append(ch);
            }
            return fn.ToString();
        }
    }
}
