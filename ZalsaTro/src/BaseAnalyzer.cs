/*
 * For a UserException, marks ErrorInfo as a user error, copies its message and sets the system-log
 * flag from SysLogWrite, IfHasInner meaning only when it wraps an inner exception.
 */
using System;

namespace ZalsaTro {
	public class BaseAnalyzer: IErrorInfoAnalyzer {
		void IErrorInfoAnalyzer.Analyze(Exception x, ErrorInfo ei) {
			if(x is UserException) {
				ei.IsUser = true;
				ei.Message = x.Message;

				switch(((UserException)x).SysLogWrite) {
				case SysLogWriteFlag.SysLog:
					ei.IsForSysLog = true;
					break;
				case SysLogWriteFlag.NoSysLog:
					ei.IsForSysLog = false;
					break;
				case SysLogWriteFlag.IfHasInner:
					ei.IsForSysLog = x.InnerException != null;
					break;
				}
			}
		}

		string IErrorInfoAnalyzer.GetExtraMessageText(Exception x) { return null; }
	}
}
