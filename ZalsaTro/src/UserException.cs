/*
 * Exception whose text is meant for the user. Its message is formatted from msg and args, and by
 * default it is logged only when it wraps an inner exception.
 */
using System;
using ZalsaTro.Strings;

namespace ZalsaTro {
	[Serializable]
	public class UserException : Exception {
		public SysLogWriteFlag SysLogWrite = SysLogWriteFlag.IfHasInner;

		public UserException(string msg, params object[] args): base(msg.FormatF(args)) { }
		public UserException(Exception innerException, string msg, params object[] args): base(msg.FormatF(args), innerException) { }

		protected UserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context) { }
	}
}
