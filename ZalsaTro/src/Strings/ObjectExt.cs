/*
 * Converts any object to text: null gives "", and IFormattable values use default formatting.
 */
using System;
namespace ZalsaTro.Strings
{
	public static class ObjectExt
	{
		public static string ToStringSafe(this object o)
		{
			return o == null ? "" : o is string ? (string)o : o is IFormattable ? ((IFormattable)o).ToString(null, null) : o.ToString();
		}
	}
}
