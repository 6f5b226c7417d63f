/*
 * Holds one error's internal flag, type name, message and stack lines, all set by the constructor
 * and exposed through read-only getters. GetStackText renders the stack for display, GetDbgText
 * feeds the debugger view, and internal code can append further lines later with AddStackLines.
 */
using ZalsaTro.Collections;
using ZalsaTro.Strings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZalsaTro
{
    /// <summary>
    /// 并不严格对应.net异常
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{GetDbgText()}")]
    public class ErrorInfoItem
    {
        /// <summary>
        /// 下面的这些属性，只是便于展示出一部分，功能不完备，依然可以完全从StackTrack分析出所有：
        /// IsInternal
        /// ExTypeName
        /// Message
        /// StackLines
        /// </summary>
        bool _IsInternal;
        public bool IsInternal { get { return _IsInternal; } }
        string _ExTypeName;
        public string ExTypeName { get { return _ExTypeName; } }
        string _Message;
        public string Message { get { return _Message; } }
        StackLine[] _StackLines;
        public StackLine[] StackLines { get { return _StackLines; } }

        public ErrorInfoItem(
            bool isInternal,
            string exTypeName,
            string message,
            StackLine[] stackLines)
        {
            this._IsInternal = isInternal;
            this._ExTypeName = exTypeName;
            this._Message = message;
            this._StackLines = stackLines;
        }

        /// <summary>
        /// Returns null when there are no stack lines; otherwise returns the text of each kept
        /// line, joined by "\r\n".
        /// </summary>
        public string GetStackText(bool includeSystem)
        {
            if (_StackLines == null)
                return null;

            // True includes the system lines as well; false keeps only the non-system ones.
            var strs = (from v in _StackLines
                        where includeSystem || !v.IsSystem
                        select v.GetLineText());
            return strs.ToStringDelimited("\r\n");
        }

        /// <summary>
        /// Shows only the type name when the message is empty; otherwise, for example, message "Not
        /// found" and type "IOException" give "Not found (IOException)".
        /// </summary>
        internal string GetDbgText()
        {
            if (_Message.IsEmpty())
            {
                return _ExTypeName;
            }
            else
            {
                return _Message + " (" + _ExTypeName + ")";
            }

        }

        #region internal
        /// <summary>
        /// Either array may be null, and the copy is skipped for a null one. For example, 3
        /// existing lines plus 2 added give 5, with the added lines at indexes 3 and 4.
        /// </summary>
        internal void AddStackLines(StackLine[] stackLines)
        {
            int c1 = _StackLines.CountSafe();
            int c2 = stackLines.CountSafe();
            var newStackLines = new StackLine[c1 + c2];
            if (_StackLines != null)
                _StackLines.CopyTo(newStackLines, 0);
            if (stackLines != null)
                stackLines.CopyTo(newStackLines, c1);
            // Swaps in a new array, so an array already obtained from StackLines keeps only the
            // old lines.
            _StackLines = newStackLines;
        }
        #endregion
    }
}
