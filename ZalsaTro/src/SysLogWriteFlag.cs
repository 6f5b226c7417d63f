namespace ZalsaTro {
	/// <summary>
	/// Whether a UserException goes to the system log.
	/// </summary>
	public enum SysLogWriteFlag {
		SysLog,
		NoSysLog,
		/// <summary>
		/// Only when it wraps another exception.
		/// </summary>
		IfHasInner
	}
}
