/*
 * Turns an exception chain into ErrorInfoItem records, innermost exception first, each holding a
 * type name, a message and parsed stack lines, and answers IErrorInfo queries from that list.
 * Setup must run first. It walks the chain from the outer exception inward, inserting each item at
 * the front and letting the analyzers set the user, message and log flags. It then records which
 * item is the real exception and can append the catch-site stack as a last item.
 */
using System;
using System.Text;
using System.Collections.Generic;

using ZalsaTro.Reflection;
using ZalsaTro.Strings;
using System.Diagnostics;
using System.Linq;

namespace ZalsaTro {
	[Serializable]
	public class ErrorInfo: IErrorInfo {
		/// <summary>
		/// Index 0 holds the innermost exception and the outermost comes last, followed by the
		/// catch-site item when Setup appends one.
		/// </summary>
		public  List<ErrorInfoItem> ErrorInfoItems = new List<ErrorInfoItem>();
		[NonSerialized]
		public  List<IErrorInfoAnalyzer> Analyzers = new List<IErrorInfoAnalyzer>() { new BaseAnalyzer() };

		private const string ErrMsg = "Программа выполнила недопустимую операцию.\r\nВ случае повтора ошибки, пожалуйста, обратитесь к системному администратору.";

		public const string CatchedBlockTitle = "catched at:";

		/// <summary>
		/// User flag, log flag and message are set once and the first assignment wins; the outer
		/// exception is analyzed first, so an outer UserException decides. Left unset, IsUser reads
		/// false and IsForSysLog true.
		/// </summary>
		private bool? _IsUser;
		public bool IsUser { get { return _IsUser == null ? false : (bool)_IsUser; } set { if(_IsUser == null) _IsUser = value; } }

		private bool? _IsForSysLog;
		public bool IsForSysLog { get { return _IsForSysLog == null ? true : (bool)_IsForSysLog; } set { if(_IsForSysLog == null) _IsForSysLog = value; } }

		private int _RealException;
		[Obsolete("4.4.2")]
		protected bool? _IsReTry = null;

		private string _Message;
		public string Message { get { return _Message == null ? "" : _Message; } set { if(_Message.IsEmpty()) _Message = value; } }


		List<ErrorInfoItem> IErrorInfo.GetErrorInfoItemList() { return ErrorInfoItems; }

		/// <summary>
		/// Non-user errors show the fixed ErrMsg text to the user, while the log text is the
		/// innermost exception's message.
		/// </summary>
		string IErrorInfo.GetExceptionMessage() { return IsUser ? Message : ErrMsg; }
		string IErrorInfo.GetExceptionMessageLog() { return IsUser ? Message : ErrorInfoItems[0].Message; }

		string IErrorInfo.GetExceptionMessages() {
			StringBuilder sb = new StringBuilder();
			for(int i=0; i<ErrorInfoItems.Count; i++) {
				ErrorInfoItem eii = ErrorInfoItems[i];
				if(i > 0)
					sb.AddDelimNE("\r\n", "------------------------------------------");
				sb.AddDelimNE("\r\n", eii.ExTypeName);
				sb.AddDelimNE("\r\n", eii.Message);
				sb.AddDelimNE("\r\n", eii.GetStackText(false));
			}
			// Removes every CR and turns each LF into CRLF, so stacks with either line ending come
			// out uniformly CRLF.
			sb.Replace("\r", "").Replace("\n", "\r\n");
			return sb.ToString();
		}

		bool IErrorInfo.IsForLog { get { return IsForSysLog; } }
		bool IErrorInfo.IsUserException { get { return IsUser; } }

		ExceptionData IErrorInfo.GetOriginalException() {
			return new ExceptionData {
				TypeName = ErrorInfoItems[0].ExTypeName,
				Message = ErrorInfoItems[0].Message,
				StackTrace = ErrorInfoItems[0].GetStackText(true)
			};
		}
		ExceptionData IErrorInfo.GetException() {
			return new ExceptionData {
				TypeName = ErrorInfoItems[_RealException].ExTypeName,
				Message = ErrorInfoItems[_RealException].Message,
				StackTrace = ErrorInfoItems[_RealException].GetStackText(true)
			};
		}
		/// <summary>
		/// Example: a UserException wrapping a TargetInvocationException wrapping an IOException
		/// gives items IOException, TargetInvocationException, UserException; the real exception is
		/// index 2, the search starts at 1, skips the internal wrapper and returns index 0.
		/// </summary>
		ExceptionData IErrorInfo.GetPrevException() {
			// Searches backward from just before the real exception; at index 0 there is none.
			int firstIndex = _RealException > 0 ? GetRealException(_RealException-1) : -1;
			if(firstIndex == -1)
				return null;
			ErrorInfoItem eii = ErrorInfoItems[firstIndex];
			return new ExceptionData {
				TypeName = eii.ExTypeName,
				Message = eii.Message,
				StackTrace = eii.GetStackText(true)
			};
		}

		public static	 ErrorInfo Create() { return new ErrorInfo(); }

		public virtual void Setup(Exception x, StackTrace catchedAt) {
			ConvertExceptionToErrorInfo(x);
			// Searches backward from the last exception item for a non-internal one. It runs
			// before the catch-site item is added, so that item is never chosen as the real
			// exception.
			_RealException = GetRealException(ErrorInfoItems.Count-1);

			if(catchedAt != null) {
				ErrorInfoItems.Add(
					new ErrorInfoItem(
						false, CatchedBlockTitle, null, GetExceptionStackLines(catchedAt.ToString())
					)
				);
			}
		}

		public void AddStack(string stack) {
		    // Extends the last item: the catch-site item when Setup received one, otherwise the
		    // outermost exception. The list must not be empty.
		    ErrorInfoItem eii = ErrorInfoItems.Last();
		    StackLine[] stackLines = GetExceptionStackLines(stack);
		    eii.AddStackLines(stackLines);
		}

		protected int GetRealException(int firstIndex) {
			return ErrorInfoItems.FindLastIndex(firstIndex, eii => ! eii.IsInternal);
		}

		protected void ConvertExceptionToErrorInfo(Exception exception) {
			for(Exception x = exception; x != null; x = x.InnerException) {
				ProcessException(x);
			}
		}

		protected virtual void ProcessException(Exception exception) {
			StringBuilder sb = new StringBuilder();
			sb.AddDelimNE("\r\n", GetDefaultMessageText(exception));
			foreach(IErrorInfoAnalyzer ai in Analyzers)
				sb.AddDelimNE("\r\n", ai.GetExtraMessageText(exception));

			ErrorInfoItem eii = new ErrorInfoItem(
				IsInternalException(exception),
				exception.GetType().GetFullName(true, true),
				sb.ToString(),
				GetExceptionStackLines(exception.StackTrace)
			);

			// Inserting at the front while the chain is walked outward-in reverses it, which
			// leaves the innermost exception at index 0.
			ErrorInfoItems.Insert(0, eii);

			foreach(IErrorInfoAnalyzer ai in Analyzers)
				ai.Analyze(exception, this);
		}

		protected virtual bool IsInternalException(Exception x) {
			// Reflection invocation wrappers count as internal. They get no message text and are
			// passed over when the real exception is chosen.
			return x is System.Reflection.TargetInvocationException;
		}
		
		protected virtual string GetDefaultMessageText(Exception x) {
			return IsInternalException(x) ? null : x.Message;
		}

		protected virtual string GetExtraMessageText(Exception x) {
			return null;
		}

		protected virtual StackLine[] GetExceptionStackLines(string stack) {
			if(stack != null)
				stack = stack.TrimEnd('\r', '\n');		//upper code will replace '\n' with "\r\n"...

			if(stack.IsEmpty())
				return null;
			// Mono separates frames with a bare LF; the Trim below drops the CR of a CRLF.
			string[] sa = stack.Split2("\n");
			int n = sa.Length;
			StackLine[] lines = new StackLine[n];
			for(int i=0; i<n; ++i) {
				string s = sa[i].Trim();
				string s1 = s;
				// Either the English or the localized frame prefix is stripped, and HasAtPrefix
				// records it so that StackLine can put an at prefix back.
				bool hasAtPrefix = s.HasPrefix("at ", ref s1, false) || s.HasPrefix("в ", ref s1, false);
				StackLine line = new StackLine();
				line.LineText = s1;
				line.IsSystem = MatchSystemFrame(s1);
				line.HasAtPrefix = hasAtPrefix;
				lines[i] = line;
			}
			return lines;
		}

		/// <summary>
		/// A blank line, or a frame starting with any listed reflection, remoting or proxy prefix,
		/// is flagged as a system frame.
		/// </summary>
		protected virtual bool MatchSystemFrame(string s) {
			if(s.IsEmptyWS())
				return true;
			string[] sa = {
				"Exception rethrown at ",
				"ZalsaTro.ReflUtils.",		// All sorts of reflection calls
				"ZalsaTro.RemoteProxy2.",
				"ZalsaTro.Runtime.Contexts.",	// Proxies for context-bound types
				"Server stack trace:",		// Remoting infrastructure
				"System.Reflection.",		// All sorts of reflection calls
				"System.Runtime.Remoting.Messaging.StackBuilderSink.",
				"System.Runtime.Remoting.Proxies.RealProxy.",
				"System.RuntimeMethodHandle.",
				"System.RuntimeType.",
				"System.Type."
			};
			foreach(string ss in sa)
				if(s.StartsWith(ss))
					return true;
			return false;
		}
	}
}
