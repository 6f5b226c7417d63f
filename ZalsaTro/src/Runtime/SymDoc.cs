using System;
using System.Diagnostics.SymbolStore;
using System.IO;
using System.Reflection.Emit;

using ZalsaTro.Strings;

namespace ZalsaTro.Runtime {
    /// <summary>
    /// The pseudo-source of a dynamic module: a text file written one line per call, defined as
    /// the module's symbol document, so that a debugger steps through the emitted IL against it.
    /// </summary>
    public class SymDoc {
        private ModuleBuilder _mb;
        private string _FileName;
        private ISymbolDocumentWriter _Doc;
        private StreamWriter _Writer;
        private int _Line;

        public int Indent;

        /// <summary>
        /// A null path puts the file in the current folder.
        /// </summary>
        public SymDoc(ModuleBuilder mb, string path, string fileName) {
            _mb = mb;
            _FileName = Path.GetFullPath(path.PathCombine(fileName));
        }

        public void OpenSrcFile() {
            _Writer = new StreamWriter(_FileName);
            _Line = 0;
            _Doc = _mb.DefineDocument(_FileName, SymLanguageType.CSharp, SymLanguageVendor.Microsoft, SymDocumentType.Text);
        }

        public void CloseSrcFile() {
            if (_Writer != null)
                _Writer.Close();
            _Writer = null;
        }

        public void AddTextLine() {
            AddLine("");
        }

        public void AddTextLine(string text, params object[] args) {
            AddLine(text.FormatF(args));
        }

        /// <summary>
        /// Writes the line and marks the IL emitted next as its sequence point.
        /// </summary>
        public void AddInstruction(ILGenerator ilg, string text, params object[] args) {
            string s = AddLine(text.FormatF(args));
            if (_Doc != null)
                ilg.MarkSequencePoint(_Doc, _Line, Indent + 1, _Line, s.Length + 1);
        }

        private string AddLine(string text) {
            string s = new string('\t', Indent) + text;
            _Writer.WriteLine(s);
            _Line++;
            return s;
        }
    }
}
