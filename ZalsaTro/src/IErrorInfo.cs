/*
 * Read view of an analyzed error: messages for user and log, two flags, and original, real and
 * previous exceptions.
 */
using System.Collections.Generic;

namespace ZalsaTro {
	public interface IErrorInfo {
		List<ErrorInfoItem> GetErrorInfoItemList();

		string GetExceptionMessage();
		string GetExceptionMessageLog();
		string GetExceptionMessages();
		bool IsForLog { get; }
		bool IsUserException { get; }

		ExceptionData GetOriginalException();
		ExceptionData GetException();
		ExceptionData GetPrevException();
	}
}
