using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaTro.Strings;

namespace ZalsaTro.Collections {
	public static class EnumerableExt {
		/// <summary>
		/// Joins every item, empty ones included, so ("", "a") with " " gives " a".
		/// </summary>
		public static string ToStringDelimited<T>(this IEnumerable<T> items, string delimiter) {
			return items.ToStringDelimited(delimiter, i => i.ToStringSafe());
		}

		public static string ToStringDelimited<T>(this IEnumerable<T> items, string delimiter, Func<T, string> toString) {
			return string.Join(delimiter, items.Select(toString));
		}

		/// <summary>
		/// -1 when the item is absent.
		/// </summary>
		public static int IndexOf<T>(this IEnumerable<T> items, T item) {
			var cmp = EqualityComparer<T>.Default;
			int i = 0;
			foreach(T t in items) {
				if(cmp.Equals(t, item))
					return i;
				i++;
			}
			return -1;
		}

		public static int CountSafe<T>(this IEnumerable<T> items) {
			return items == null ? 0 : items.Count();
		}

		public static R[] ToArray<T, R>(this IEnumerable<T> items, Func<T, R> select) {
			return items.Select(select).ToArray();
		}

		public static void ProcessAll<T>(this IEnumerable<T> items, Action<T> action) {
			foreach(T t in items)
				action(t);
		}

		public static bool Exists<T>(this IEnumerable<T> items, Func<T, bool> predicate) {
			return items.Any(predicate);
		}

		/// <summary>
		/// The value of key, or the type's default when the key is absent.
		/// </summary>
		public static V Get<K, V>(this IDictionary<K, V> dict, K key) {
			V v;
			return dict.TryGetValue(key, out v) ? v : default(V);
		}

		public static void Set<K, V>(this IDictionary<K, V> dict, K key, V value) {
			dict[key] = value;
		}

		/// <summary>
		/// Calls create only when the key is absent, and keeps what it returns.
		/// </summary>
		public static V GetOrCreate<K, V>(this IDictionary<K, V> dict, K key, Func<V> create) {
			V v;
			if(!dict.TryGetValue(key, out v))
				dict[key] = v = create();
			return v;
		}
	}
}
