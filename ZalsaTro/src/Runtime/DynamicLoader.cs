/*
 * Keeps assemblies emitted in memory findable by the runtime and wraps assembly and module
 * creation for code generation. DynamicAssembly builds either a run-only assembly, which it
 * registers with DynamicAssemblyResolver, or a save-only assembly in a folder that Save writes to
 * disk. The resolver answers AppDomain.AssemblyResolve from a static dictionary that all threads
 * share under one lock. Install must have been called before registered assemblies can be found by
 * name. DynamicAssemblies holds one shared run-only assembly that is created lazily.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;

using ZalsaTro.Strings;
using ZalsaTro.Collections;
using ZalsaTro.IO;

#endregion

namespace ZalsaTro.Runtime {
    public class DynamicAssemblyResolver {
        /// <summary>
        /// Keyed by AssemblyBuilder.FullName. The same object is also the lock that guards the
        /// install flag.
        /// </summary>
        private static Dictionary<string, Assembly> _Assemblies = new Dictionary<string, Assembly>();
        private static bool _IsAssemblyResolverInstalled;

        /// <summary>
        /// install an assembly resolver that finds dynamically created assemblies that have not been saved so far
        /// call once in a process only
        /// </summary>
        public static void Install() {
            lock (_Assemblies) { // protect _Assemblies and _IsAssemblyResolverInstalled
                if (!_IsAssemblyResolverInstalled) {
                    // Because of the flag, the handler is attached only once, even when Install is
                    // called again.
                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                    _IsAssemblyResolverInstalled = true;
                }
            }
        }

        public static void AddAssembly(AssemblyBuilder ab) {
            lock (_Assemblies) // protect _Assemblies
                _Assemblies[ab.FullName] = ab;
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            // A lookup succeeds only when the requested name string equals the full name that
            // AddAssembly stored.
            lock (_Assemblies) // protect _Assemblies
                return _Assemblies.Get(args.Name);
        }
    }// class DynamicAssemblyResolver


    public static class DynamicAssemblies {
        /// <summary>
        /// In its default mode, Lazy creates the assembly only on first access, even when several
        /// threads read AOProxies at the same time.
        /// </summary>
        private static Lazy<DynamicAssembly> _AOProxies =
            new Lazy<DynamicAssembly>
            (
                ()=>        new DynamicAssembly("__AOProxies")
            );// end of lazy

        public static DynamicAssembly AOProxies {
            get {
                return _AOProxies.Value;
            }
        }
    }// class DynamicAssemblies


    public class DynamicAssembly {
        AssemblyBuilder _ab;
        ModuleBuilder _mb;
        public ModuleBuilder ModBuilder { get { return _mb; } }
        string _FileName;
        SymDoc _SymDoc;
        public SymDoc SymDoc {
            get {
                return _SymDoc;
            }
        }//prop


        public DynamicAssembly(string name, bool emitDebugInfo = false, string path=null) {
            if (name.IsEmpty())
                throw new ArgumentException("name");// don't localize

            var an = new AssemblyName();
            if (path == null) {
                an.Name = name;
                _ab = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);
                _mb = _ab.DefineDynamicModule(name, emitDebugInfo);

                // Only run-only assemblies are registered here. Save-mode assemblies are never
                // added to the resolver.
                DynamicAssemblyResolver.AddAssembly(_ab);
            } else {
                // Backslash, slash and colon become '_' before the name is used as a file name, so
                // "a/b:c" becomes "a_b_c".
                name = ReplaceInvalidChars(name);

                an.Name = name;
                path = Path.GetFullPath(path); // path must not end with a separator
                FileUtils.EnsureFolderExist(path);
                _ab = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Save, path);


                // _FileName is set only in save mode, and that is what lets Save skip writing for
                // run-only assemblies.
                _FileName = name + ".dll";
                _mb = _ab.DefineDynamicModule(name, _FileName, emitDebugInfo);
            }
            if (emitDebugInfo) {
                _SymDoc = new SymDoc(_mb, path, name+ ".txt");
                _SymDoc.OpenSrcFile();
            }
        }


        private string ReplaceInvalidChars(string name) {
            name = name.RegexReplace(@"[\\/:]", "_", System.Text.RegularExpressions.RegexOptions.None);
            return PathUtils.GetValidFileName(name);
        }

        public void Save() {
            if (_SymDoc != null)
                _SymDoc.CloseSrcFile();
            if (!_FileName.IsEmpty())
                _ab.Save(_FileName);
        }//func
    }// class DynamicAssembly
}
