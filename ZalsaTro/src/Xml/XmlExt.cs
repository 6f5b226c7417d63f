using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ZalsaTro.Xml {
	public static class XmlExt {
		/// <summary>
		/// The attribute's value, or null when the element has no such attribute.
		/// </summary>
		public static string GetAttributeValue(this XElement el, string name) {
			XAttribute a = el.Attribute(name);
			return a == null ? null : a.Value;
		}

		/// <summary>
		/// Drops the characters that XML 1.0 forbids, such as control characters and lone
		/// surrogates.
		/// </summary>
		public static string ToSafeXmlText(this string s) {
			if(s == null)
				return null;
			StringBuilder sb = new StringBuilder(s.Length);
			for(int i=0; i<s.Length; i++) {
				if(XmlConvert.IsXmlChar(s[i])) {
					sb.Append(s[i]);
				} else if(i + 1 < s.Length && XmlConvert.IsXmlSurrogatePair(s[i+1], s[i])) {
					sb.Append(s[i]).Append(s[++i]);
				}
			}
			return sb.ToString();
		}
	}
}
