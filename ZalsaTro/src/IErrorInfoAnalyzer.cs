using System;

namespace ZalsaTro {
	/// <summary>
	/// ErrorInfo asks each analyzer about every exception in the chain, from outer to inner.
	/// </summary>
	public interface IErrorInfoAnalyzer {
		void Analyze(Exception x, ErrorInfo ei);
		/// <summary>
		/// Text added to the exception's message, or null for none.
		/// </summary>
		string GetExtraMessageText(Exception x);
	}
}
