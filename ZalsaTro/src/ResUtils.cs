/*
 * Reads resources embedded in an assembly, which is given as an Assembly, as a Type whose assembly
 * is used, or as a name loaded through ReflUtils.LoadAssembly. A path is converted to a dotted
 * name and looked up first as the assembly's simple name plus ".res." plus that name, then by
 * comparing it with the part after ".res." in every manifest resource name. If both lookups miss,
 * GetStream throws an exception listing the available names, while GetStreamSafe returns null.
 * GetResFileNames lists the ".res." resources split into name and extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ZalsaTro.Strings;
using ZalsaTro.Collections;
using System;

namespace ZalsaTro
{
    public static class ResUtils
    {
        public static string GetString(string fileName, object assName)
        {
            return GetString(fileName, assName, Encoding.UTF8);
        }

        /// <summary>
        /// The codepage goes to Encoding.GetEncoding, so a number it does not recognise makes that
        /// call throw before any resource is read.
        /// </summary>
        public static string GetString(string fileName, object assName, int codepage)
        {
            return GetString(fileName, assName, Encoding.GetEncoding(codepage));
        }

        public static string GetString(string fileName, object assName, Encoding encoding)
        {
            // The using block disposes the stream once the text is read; a null stream (unresolved
            // assembly) makes the StreamReader constructor throw ArgumentNullException.
            using (Stream stream = GetStream(fileName, assName))
            {
                StreamReader r = new StreamReader(stream, encoding);
                return r.ReadToEnd();
            }
        }

        public static Stream GetStream(string fileName, object assName)
        {
            return _GetStream(fileName, assName, true);
        }

        public static Stream GetStreamSafe(string fileName, object assName)
        {
            return _GetStream(fileName, assName, false);
        }

        /// <summary>
        /// Returns null when the assembly cannot be resolved, otherwise an array that may be empty.
        /// </summary>
        public static ResFileInfo[] GetResFileNames(object assName, string prefix)
        {
            Assembly ass = GetAssembly(assName);
            if (ass == null)
                return null;

            // For "MyAsm.res.img.logo.png", fn is "img.logo.png", the greedy n takes "img.logo" up
            // to the last dot and e is "png".
            Regex r = new Regex(@".+?\.res\.(?'fn'(?'n'.+)\.(?'e'.*))", RegexOptions.IgnoreCase);
            string[] names = ass.GetManifestResourceNames();

            List<ResFileInfo> res = new List<ResFileInfo>();

            foreach (string name in names) 
            {
                Match m = r.Match(name);
                if (!m.Success)
                    continue;

                string n = m.Groups["n"].Value;
                string fullName = m.Groups["fn"].Value;
                string ext = m.Groups["e"].Value;

                // n is passed by ref, so the stored Name is whatever HasPrefix leaves in it.
                if (prefix != null && !n.HasPrefix(prefix, ref n, true))
                    continue;

                ResFileInfo info = new ResFileInfo() { FullName = fullName, Name = n, Ext = ext };
                res.Add(info);
            }

            return res.ToArray();
        }

        private static Stream _GetStream(string fileName, object assName, bool throwIfNotFound)
        {
            Assembly ass = GetAssembly(assName);
            if (ass == null)
                return null;

            string name = _GetName(fileName);

            // With fileName "img\logo.png" and assembly "MyAsm" this asks for
            // "MyAsm.res.img.logo.png".
            string qualifiedName = ass.GetName().Name + ".res." + name;

            Stream s = ass.GetManifestResourceStream(qualifiedName);

            if (s != null)
                return s;

            // Check with regexp ignore case
            Regex r = new Regex(@".+?\.res\.(?'n'.+)", RegexOptions.IgnoreCase);
            string[] names = ass.GetManifestResourceNames();

            foreach (string _name in names)
            {
                Match m = r.Match(_name);
                if (!m.Success)
                    continue;

                string nameOnly = m.Groups["n"].Value;
                // The first match in manifest order wins.
                if (nameOnly.EqualsCI(name))
                    return ass.GetManifestResourceStream(_name);
            }

            // GetStreamSafe stops here and returns null.
            if (!throwIfNotFound)
                return null;

            // Not found. Throw an exception listing all available resources

            List<string> availableResources = new List<string>();

            foreach (string _name in names)
            {
                Match m = r.Match(_name);
                if (!m.Success)
                    continue;

                string nameOnly = m.Groups["n"].Value;
                availableResources.Add(nameOnly);
            }

            availableResources.Sort();

            string s2 = string.Format("Can not find resource: \r\n{0} in {1}\r\n\r\nList of all available resources:\r\n{2}", fileName, ass.GetName().Name, availableResources.ToStringDelimited("\r\n"));

            throw new System.Exception(s2);
        }

        /// <summary>
        /// Any other argument, including null, yields null, which callers turn into a null result.
        /// </summary>
        static Assembly GetAssembly(object assName)
        {
            Assembly a = assName as Assembly;
            if (a != null)
                return a;

            Type t = assName as Type;
            if (t != null)
                return t.Assembly;

            string s = assName as string;
            if (s != null)
                return ReflUtils.LoadAssembly(s);

            return null;
        }

        /// <summary>
        /// Convert directory separators '\' and '/' to '.'
        /// </summary>
        static string _GetName(string s)
        {
            // "img/icons\a.png" becomes "img.icons.a.png"; a null path throws here.
            return s.Replace('\\', '.').Replace('/', '.');
        }
    }

    /// <summary>
    /// FullName is the whole part after ".res.", Name that part up to its last dot, and Ext the
    /// text after it.
    /// </summary>
    public class ResFileInfo
    {
        public string FullName;
        public string Name;
        public string Ext;
    }
}
