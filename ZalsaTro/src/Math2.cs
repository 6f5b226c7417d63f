// KM数学拡張メソッド

using System;

namespace ZalsaTro {

/// <summary>
/// KM数学拡張メソッドを実装します
/// </summary>
public static class Math2 {

	/// <summary>
	/// 指定した値を下限値と上限値の範囲内に収めて返します。
	/// </summary>
	/// <param name="v">値</param>
	/// <param name="lo">下限値</param>
	/// <param name="hi">上限値</param>
	/// <returns>範囲内に収めた値</returns>
	public static int RangeLo(int v, int lo, int hi)
		{ return Math.Max(lo, Math.Min(hi, v));   }

	/// <summary>
	/// 指定した値を下限値と上限値の範囲内に収めて返します。
	/// </summary>
	/// <param name="v">値</param>
	/// <param name="lo">下限値</param>
	/// <param name="hi">上限値</param>
	/// <returns>範囲内に収めた値</returns>
	public static double RangeLo(double v, double lo, double hi)
		{ return Math.Max(lo, Math.Min(hi, v));   }

	// vを範囲内に丸める
	public static int RangeHi(int v, int lo, int hi)
		{ return Math.Min(hi, Math.Max(lo, v));	  }

	// 整数に丸める
	public static int Round(double v)
		{ return (int)Math.Round(v);	}

	// 整数に丸める
	public static int ToIntRound(this float v)
		{ return (int)Math.Round(v);	}

	// 切り上げて整数にする
	public static int ToIntCeiling(this float v)
		{ return (int)Math.Ceiling(v);	}

}

} // ZalsaTro
