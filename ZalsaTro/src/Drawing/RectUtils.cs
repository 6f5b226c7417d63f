using System.Drawing;

namespace ZalsaTro.Drawing {

public static class RectUtils {

	/// <summary>
	/// rc moved so that its centre is outer's; its size stays.
	/// </summary>
	public static Rectangle CenterRect(Rectangle rc, Rectangle outer) {
		return new Rectangle(
			outer.X + (outer.Width - rc.Width) / 2, outer.Y + (outer.Height - rc.Height) / 2,
			rc.Width, rc.Height
		);
	}

	/// <summary>
	/// Moves each edge inward by its amount; a negative amount moves it outward.
	/// </summary>
	public static Rectangle RectModify(Rectangle rc, int left, int right, int top, int bottom) {
		return Rectangle.FromLTRB(rc.Left + left, rc.Top + top, rc.Right - right, rc.Bottom - bottom);
	}

}
}
