/*
 * Extension methods on Graphics for WinForms painting: blending colors, drawing outlines and fills
 * that are shrunk by one pixel to match GDI+ pen coverage, drawing images through a color matrix
 * for alpha and brightness, and drawing aligned text. Most helpers create their own pen, brush,
 * StringFormat or ImageAttributes and dispose of it before returning, while overloads that take a
 * Pen or Brush leave it to the caller. DrawStringEx relies on GetTextMetrics, which measures where
 * the text's ink falls inside a large layout box, to shift or shrink the target rectangle and to
 * append an ellipsis when the text is too wide. In DEBUG builds, FillSolidRect and
 * FillSolidRectRing can paint random colors instead when RndClrMode is set and Scroll Lock is
 * toggled on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace ZalsaTro.Drawing {

/// <summary>
/// この ControlPaint のための拡張メソッドを実装するクラスです。
/// Graphics.DrawRect(), Graphics.DrawStringEx() など
/// </summary>
public static class ControlPaintEx {

	/// <summary>
	/// 2つの色を指定された割合でブレンドした色を返します
	/// </summary>
	/// <param name="c1">最初の色</param>
	/// <param name="c2">2 つ目の色</param>
	/// <param name="k">2つ目の色の割合 (0～255)</param>
	/// <returns></returns>
	public static Color MixColors(Color c1, Color c2, int k) {
		// The alpha of both inputs is dropped, so the result is always opaque; k = 0 returns c1's
		// RGB and k = 255 returns c2's.
		int R = MixColorComponent(c1.R, c2.R, k);
		int G = MixColorComponent(c1.G, c2.G, k);
		int B = MixColorComponent(c1.B, c2.B, k);
		return Color.FromArgb(R, G, B);
	}
	private static int MixColorComponent(int x1, int x2, int k) {
		// Integer division truncates, e.g. x1 = 100, x2 = 200, k = 100 gives (15500 + 20000) / 255
		// = 139; a k outside 0..255 can push a component out of range, and Color.FromArgb then
		// throws.
		return (x1 * (255 - k) + x2 * k) / 255;
	}

	/// <summary>
	/// 矩形の枠線を描く。
	/// Graphics.DrawRectangle() では右と下が抜けるため、それを補正する
	/// </summary>
	public static void DrawRect(this System.Drawing.Graphics g, Rectangle rc, Color c) {
		// A 1-pixel pen covers X through X + Width inclusive, so a 10-wide rc at X = 0 is drawn as
		// width 9 and covers columns 0..9; a zero-size rc draws nothing.
		if (rc.Width == 0 || rc.Height == 0) return;
		rc.Width  -= 1;
		rc.Height -= 1;
		using (var pen = new Pen(c)) {
			g.DrawRectangle(pen, rc);
		}
	}

	/// <summary>
	/// 矩形の枠線を描く。
	/// Graphics.DrawRectangle() では右と下が抜けるため、それを補正する
	/// </summary>
	public static void DrawRect(this System.Drawing.Graphics g, Rectangle rc, Pen pen) {
		// The pen belongs to the caller and is not disposed here; the correction stays one pixel
		// whatever the pen width.
		if (rc.Width == 0 || rc.Height == 0) return;
		rc.Width  -= 1;
		rc.Height -= 1;
		g.DrawRectangle(pen, rc);
	}

	// ランダムな色
	private static Random rnd = new Random();
	/// <summary>
	/// Every read takes three new components from the shared rnd, with alpha left at 255.
	/// </summary>
	public static Color RndColor {
		get { return Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256));  }
	}
	/// <summary>
	/// Unlike the outline helpers, this fills the full rc with no one-pixel shrink.
	/// </summary>
	public static void FillRectRndColor(this System.Drawing.Graphics g, Rectangle rc) {
		using (var brush = new SolidBrush(RndColor)) {
			g.FillRectangle(brush, rc);
		}
	}

	// デバッグ用。ScrollLock=on なら色指定に関係なくランダムな色で塗る。ScrollLock=off なら指定どおり
	public static bool           RndClrMode = false;
	/// <summary>
	/// Marked Conditional("DEBUG"), so in release builds the calls and their arguments are removed
	/// and c reaches the brush unchanged.
	/// </summary>
	[Conditional("DEBUG")]
	private static void SetRndClr(ref Color c) {
		if (RndClrMode && DbgUtils.ScrollLockOn) {
			c = RndColor;
		}
	}

	/// <summary>
	/// 矩形を指定した色で塗りつぶす
	/// </summary>
	public static void FillSolidRect(this System.Drawing.Graphics g, Rectangle rc, Color c) {
		SetRndClr(ref c);
		using (var brush = new SolidBrush(c)) {
			g.FillRectangle(brush, rc);
		}
	}

	/// <summary>
	/// 矩形リングを指定した色で塗りつぶす
	/// </summary>
	public static void FillSolidRectRing(this System.Drawing.Graphics g, Rectangle rc1, Rectangle rc2, Color c) {
		// The brush is created here and disposed after FillRectRing returns.
		SetRndClr(ref c);
		using (var brush = new SolidBrush(c)) {
			g.FillRectRing(rc1, rc2, brush);
		}
	}

	/// <summary>
	/// 矩形リングを指定した色で塗りつぶす
	/// </summary>
	public static void FillRectRing(this System.Drawing.Graphics g, Rectangle rc1, Rectangle rc2, System.Drawing.Brush b) {
		// GraphicsPath fills with the alternate fill mode by default, so an area inside both
		// rectangles is left unpainted; with rc2 inside rc1 only the frame between them is filled.
		using (var path = new GraphicsPath()) {
			path.AddRectangle(rc1);
			path.AddRectangle(rc2);
			g.FillPath(b, path);
		}
	}

	/// <summary>
	/// 指定した座標の１ピクセルを塗る
	/// </summary>
	public static void SetPixel(this System.Drawing.Graphics g, int x, int y, Color c) {
		// Graphics has no per-pixel setter, so a 1x1 fill is used instead; it passes through the
		// current transform and clip.
		using (var brush = new SolidBrush(c)) {
			g.FillRectangle(brush, x, y, 1, 1);
		}
	}

	/// <summary>
	/// 矩形領域に収まる楕円を描く
	/// </summary>
	public static void DrawEllipse(this System.Drawing.Graphics g, Rectangle rc, Color c) {
		// The same one-pixel shrink as DrawRect keeps the ellipse's outline inside rc.
		rc.Width  -= 1;
		rc.Height -= 1;
		using (var pen = new Pen(c)) g.DrawEllipse(pen, rc);
	}

	/// <summary>
	/// 矩形領域に収まる楕円を描く
	/// </summary>
	public static void DrawEllipse(
		this System.Drawing.Graphics g, Rectangle rc, Color c, float penWidth
	) {
		rc.Width  -= 1;
		rc.Height -= 1;
		using (var pen = new Pen(c, penWidth)) g.DrawEllipse(pen, rc);
	}

	/// <summary>
	/// 指定した座標を中心とした半径 r の円を描く
	/// </summary>
	public static void DrawEllipse(this System.Drawing.Graphics g, int x, int y, int r, Color c) {
		// For x = 50, y = 50, r = 10 the box is (40, 40, 20, 20), which the Rectangle overload
		// shrinks to 19x19, so the circle spans pixels 40..59.
		Rectangle rc = new Rectangle(x - r, y - r, r * 2, r * 2);
		DrawEllipse(g, rc, c);
	}

	/// <summary>
	/// 指定した座標を中心とした半径 r の円を描く
	/// </summary>
	public static void DrawEllipse(
		this System.Drawing.Graphics g, int x, int y, int r, Color c, float penWidth
	) {
		Rectangle rc = new Rectangle(x - r, y - r, r * 2, r * 2);
		DrawEllipse(g, rc, c, penWidth);
	}

	/// <summary>
	/// 指定した座標を中心とした半径 r の円を描く
	/// </summary>
	public static void DrawEllipse(this System.Drawing.Graphics g, Point center, int r, Color c) {
		DrawEllipse(g, center.X, center.Y, r, c);
	}

	/// <summary>
	/// 指定した座標を中心とした半径 r の円を描く
	/// </summary>
	public static void DrawEllipse(
		this System.Drawing.Graphics g, Point center, int r, Color c, float penWidth
	) {
		DrawEllipse(g, center.X, center.Y, r, c, penWidth);
	}

	/// <summary>
	/// 矩形領域に収まる楕円を、指定した色で塗りつぶす
	/// </summary>
	public static void FillEllipse(this System.Drawing.Graphics g, Rectangle rc, Color c) {
		// Shrinking the fill box by one pixel makes the filled area match the outline DrawEllipse
		// draws for the same rc.
		rc.Width  -= 1;
		rc.Height -= 1;
		using (var brush = new SolidBrush(c)) {
			g.FillEllipse(brush, rc);
		}
	}


	/// <summary>
	/// The source region is rc's size taken from the image's top-left at pixel scale, so the image
	/// is cropped rather than scaled; brightness is fixed at 1.
	/// </summary>
	public static void DrawImgAlpha(
		this System.Drawing.Graphics g, Image img, Rectangle rc, float alpha
	){
		using (var imgAttr = CreateAlphaImageAttr(alpha, 1.0f)) {
			g.DrawImage(
				img, rc,
				0, 0, rc.Width, rc.Height, GraphicsUnit.Pixel, imgAttr
			);
		}
	}

	/// <summary>
	/// 指定したポイントの位置にアルファブレンディングを付け、Image を描画する.
	/// </summary>
	/// <param name="g">Graphics オブジェクト</param>
	/// <param name="img">表示する Image オブジェクト</param>
	/// <param name="pt">Graphics オブジェクトに対する描画先の左上隅の位置</param>
	/// <param name="alpha">アルファ値</param>
	/// <param name="bright">輝度</param>
	public static void DrawImgAlpha(
		this System.Drawing.Graphics g, Image img, Point pt, float alpha, float bright
	){
		using (var imgAttr = CreateAlphaImageAttr(alpha, bright)) {
			// The destination is the image's own size, so the image is drawn unscaled with its
			// top-left corner at pt.
			Rectangle rc = new Rectangle(pt, img.Size);
			g.DrawImage(
				img, rc,
				0, 0, img.Width, img.Height, GraphicsUnit.Pixel, imgAttr
			);
		}
	}

	/// <summary>
	/// 半透明と輝度用の ImageAttribuets を作る
	/// </summary>
	private static ImageAttributes CreateAlphaImageAttr(float alpha, float bright) {
		// The diagonal scales R, G and B by bright and A by alpha, e.g. alpha 0.5 halves each
		// pixel's opacity and bright 0.5 halves each color toward black; the final 1 keeps the
		// matrix's constant term. The caller must dispose of the returned object.
		var imgAttr = new ImageAttributes();
		var clrMtxAry = new float[][]{
			new float[5]{bright,   0,   0,     0,   0},	// 伝播赤成分
			new float[5]{      0,bright,   0,     0,   0},	// 伝播緑成分
			new float[5]{      0,   0,bright,     0,   0},	// 伝播青成分
			new float[5]{      0,   0,   0,alpha,   0},	// 伝播アルファ
			new float[5]{      0,   0,   0,    0, 1.0f},
		};
		var clrMtx = new ColorMatrix(clrMtxAry);
		imgAttr.SetColorMatrix(clrMtx);
		return imgAttr;
	}

	/// <summary>
	/// 文章の描画。
	/// </summary>
	public static void DrawText(
		this System.Drawing.Graphics g, string text, Font font, Color c, Rectangle rc,
		ContentAlignment align, bool wrap = true
	){
		// A zero-width or zero-height rectangle draws nothing.
		if (rc.Width == 0 || rc.Height == 0) return;
		using (var sf = CreateStringFormat(align, wrap)) {
		using (var brush = new SolidBrush(c)) {
			g.DrawString(text, font, brush, rc, sf);
		}
		}
	}

	/// <summary>
	/// The caller owns and must dispose of the returned format; Trimming.None keeps GDI+ from
	/// cutting or ellipsizing text itself, and NoWrap replaces any other format flags.
	/// </summary>
	public static StringFormat CreateStringFormat(System.Drawing.ContentAlignment align, bool wrap) {
		StringFormat sf = new StringFormat();
		SetStringAlign(sf, align);
		if (!wrap)	sf.FormatFlags = StringFormatFlags.NoWrap;
		sf.Trimming = StringTrimming.None;
		return sf;
	}

	/// <summary>
	/// The first switch sets the vertical alignment and the second the horizontal one; a value
	/// outside the nine named cases leaves the format's existing settings as they are.
	/// </summary>
	public static void SetStringAlign(StringFormat sf, ContentAlignment align) {
		switch (align) {
			case ContentAlignment.TopLeft:
			case ContentAlignment.TopCenter:
			case ContentAlignment.TopRight:
				sf.LineAlignment = StringAlignment.Near; break;

			case ContentAlignment.MiddleLeft:
			case ContentAlignment.MiddleCenter:
			case ContentAlignment.MiddleRight:
				sf.LineAlignment = StringAlignment.Center; break;

			case ContentAlignment.BottomLeft:
			case ContentAlignment.BottomCenter:
			case ContentAlignment.BottomRight:
				sf.LineAlignment = StringAlignment.Far; break;
		}
		switch (align) {
			case ContentAlignment.TopLeft:
			case ContentAlignment.MiddleLeft:
			case ContentAlignment.BottomLeft:
				sf.Alignment = StringAlignment.Near; break;

			case ContentAlignment.TopCenter:
			case ContentAlignment.MiddleCenter:
			case ContentAlignment.BottomCenter:
				sf.Alignment = StringAlignment.Center; break;

			case ContentAlignment.TopRight:
			case ContentAlignment.MiddleRight:
			case ContentAlignment.BottomRight:
				sf.Alignment = StringAlignment.Far; break;
		}
	}

	/// <summary>
	/// sf is changed while this method runs; its Alignment is put back at the end, but it keeps the
	/// measurable character range that GetTextMetrics sets on it.
	/// </summary>
	public static void DrawStringEx(
		this System.Drawing.Graphics g, string s, Font font, Brush brText, Rectangle rcText, StringFormat sf
	){
		// The caller's format gets its own alignment back at the end.
		var alignment = sf.Alignment;
		// 余白込みのテキスト矩形を得る
		var metrics = GetTextMetrics(g, s, font, sf);
		// When the text does not fit, it is laid out from the left, and the ellipsis is placed
		// right after the shortened text rectangle.
		if (metrics.Width > rcText.Width) {
		// 余白込みのテキスト矩形幅が描画範囲より大きいとき

			// 短縮が発生した時は、テキストを左揃えにして考える
			if (sf.Alignment != StringAlignment.Near) {
				// The margins depend on alignment, so the text is measured again once it is
				// switched to Near.
				sf.Alignment = StringAlignment.Near;
				metrics = GetTextMetrics(g, s, font, sf);
			}
			
			// "…" のメトリクスを得る
			string ellipsis = "…";
			StringFormat sfEllipsis = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap);
			sfEllipsis.LineAlignment = sf.LineAlignment;
			sfEllipsis.Trimming = StringTrimming.None;
			sfEllipsis.Alignment = StringAlignment.Near;
			var metricsEllipsis = GetTextMetrics(g, ellipsis, font, sfEllipsis);

			// "…" を描く矩形
			Rectangle rcEllipsis
				= new Rectangle(0, rcText.Y, metricsEllipsis.Width, rcText.Height);
			// rcEllipsis starts at X 0 minus its own left margin and is later moved by
			// rcText.Right, so the ellipsis ink begins at the shortened text's right edge.
			rcEllipsis.Offset(-metricsEllipsis.LeftMargin, 0);

			// 右側を "…" の幅だけ削る
			rcText.Offset(-metrics.LeftMargin, 0);
			rcText = RectUtils.RectModify(
				rcText, 0, metricsEllipsis.Width,
				0, 0
			);

			// 通常の描画矩形の右に "…" の矩形を描く
			rcEllipsis.Offset(rcText.Right, 0);
			// A rectangle with no positive width is not drawn.
			if (rcEllipsis.Width > 0)
				g.DrawString(ellipsis, font, brText, rcEllipsis, sfEllipsis);
			sfEllipsis.Dispose();

		} else { // 余白込みのテキスト矩形が描画範囲内に収まる時

			// LeadingMargin の調整
			switch (sf.Alignment) {

				// For example, with a width of 100, a measured width of 60 and a left margin of 3,
				// the rectangle moves 20 right, then 3 back and grows by 3, so the ink starts 20
				// pixels into the original area.
				case StringAlignment.Center:
				// 中央寄せは、テキスト始端が本来と異なるため、
				// 左寄せで余白込みのテキスト(s)の矩形を得て、
				// 指定された矩形 rcText の可視矩形の中央にくるよう、
				// 左寄せで得た矩形を移動する
					sf.Alignment = StringAlignment.Near;
					metrics = GetTextMetrics(g, s, font, sf);
					rcText.Offset((rcText.Width - metrics.Width) / 2, 0);
					rcText.X -= metrics.LeftMargin;
					rcText.Width += metrics.LeftMargin;
					break;
				// RightMargin is the gap between the ink and the right edge of the measuring box,
				// so widening by it lands the last glyph's ink on rcText's original right edge.
				case StringAlignment.Far:
				// 右寄せは、右の余白分だけ幅を広げる
					rcText.Width += metrics.RightMargin;
					break;
				// Moving left by the leading margin makes the first glyph's ink start exactly at
				// rcText.X.
				case StringAlignment.Near:
				// 左寄せは、1文字の描画対象の値には左の余白を含んでしまうため、
				// 左側の余白を削る
					rcText.X -= metrics.LeftMargin;
					rcText.Width += metrics.LeftMargin;
					break;
			}
		}

		// 通常テキストを描く
		if (rcText.Width > 0)
			g.DrawString(s, font, brText, rcText, sf);
		sf.Alignment = alignment;
	}

	/// <summary>
	/// These are whole-pixel distances measured inside GetTextMetrics' 10000-wide layout box.
	/// </summary>
	private struct TextMetrics {
		public int Width;
		public int LeftMargin;
		public int RightMargin;
	}
	private static TextMetrics GetTextMetrics(
		this System.Drawing.Graphics g, string s, Font font, StringFormat sf
	) {
		// テキストの幅を測るための矩形を作っておく
		RectangleF rcMeasureText = new RectangleF(0, 0, 10000, 10000);

		// 文字列全体の範囲を測る
		sf.SetMeasurableCharacterRanges(new CharacterRange[]{new CharacterRange(0, s.Length)});
		// Only one range is set, so there is at most one region, and only the first entry of each
		// list is returned.
		var regions = g.MeasureCharacterRanges(s, font, rcMeasureText, sf);
		// Empty text gives no region, and so no width and no margins.
		if (regions.Length == 0) return new TextMetrics();

		List<int> ndLeftAry = new List<int>();
		List<int> ndWidthAry = new List<int>();
		List<int> ndRightAry = new List<int>();
		foreach (var region in regions) {
			// Bounds are relative to the 10000x10000 box, so with Near alignment RightMargin is
			// almost the whole box; only the Far path in DrawStringEx reads it.
			var rcBounds = region.GetBounds(g);
			region.Dispose();
			int ndLeft  = (int)Math.Round(rcBounds.X);
			int ndRight = (int)Math.Round(rcBounds.Right);
			ndLeftAry.Add(ndLeft);
			ndWidthAry.Add(ndRight - ndLeft);
			ndRightAry.Add((int)Math.Round(rcMeasureText.Right) - ndRight);
		}

		return new TextMetrics(){
			LeftMargin  = ndLeftAry[0],
			Width       = ndWidthAry[0],
			RightMargin = ndRightAry[0]
		};
	}

}


/// <summary>
/// ControlPaintEx 内で使われるデバッグ用補助クラスです。
/// </summary>
static class DbgUtils {
	
	/// <summary>
	/// The low bit of GetKeyState is the key's toggle state, so ScrollLockOn tracks whether Scroll
	/// Lock is switched on, not whether the key is being held down.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("User32.dll")]
	public static extern short GetKeyState(int virtKey);
	public static bool ScrollLockOn{
		get { return ((GetKeyState((int)Keys.Scroll) & 1) != 0); }
	}

}
}
