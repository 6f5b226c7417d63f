/*
 * Tests the drawing helpers, rectangle maths, embedded-resource lookup, file and temp-file
 * helpers, path utilities and small numeric and string extensions. Drawing checks go through Draw,
 * which paints onto a fresh white 40x40 bitmap, and Ink, which reports whether any dark pixel lies
 * in a band of columns. The file tests share the temp folder Tmp. The template test writes a
 * registry key under HKEY_CLASSES_ROOT and removes it in a finally block, so a failed assertion
 * does not leave the key behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ZalsaTro;
using ZalsaTro.Drawing;
using ZalsaTro.IO;
using ZalsaTro.Strings;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Z4 to Z8: drawing, resources, files, paths and the small helpers.
  /// </summary>
  public class UtilTests
  {
    /// <summary>
    /// Shared scratch folder for the file tests; it is not cleaned between tests, so each test
    /// deletes the exact files it expects to be absent.
    /// </summary>
    static readonly string Tmp = Path.Combine(Path.GetTempPath(), "wortschatz-tests");

    /// <summary>
    /// The Graphics is disposed before returning so drawing is flushed and GetPixel sees it; the
    /// caller owns the returned bitmap.
    /// </summary>
    static Bitmap Draw(Action<Graphics> draw)
    {
      var bmp = new Bitmap(40, 40);
      using (var g = Graphics.FromImage(bmp)) {
        g.Clear(Color.White);
        draw(g);
      }
      return bmp;
    }

    /// <summary>
    /// Whether any dark pixel lies in the columns from x0 up to x1.
    /// </summary>
    static bool Ink(Bitmap bmp, int x0, int x1)
    {
      // x1 is exclusive, so Ink(bmp, 21, 40) scans columns 21 to 39 over every row; a red channel
      // below 128 counts as ink.
      for (int x = x0; x < x1; x++)
        for (int y = 0; y < bmp.Height; y++)
          if (bmp.GetPixel(x, y).R < 128)
            return true;
      return false;
    }

    [Fact]
    public void ControlPaintEx_ColoursRectsRingsImagesAndText()
    {
      // Weight 128 between black and white lands on 128 grey, and weight 0 leaves the first colour
      // unchanged.
      Assert.Equal(Color.FromArgb(128, 128, 128), ControlPaintEx.MixColors(Color.Black, Color.White, 128));
      Assert.Equal(Color.FromArgb(255, 0, 0), ControlPaintEx.MixColors(Color.Red, Color.Blue, 0));

      // A 10x10 rectangle at (10,10) reaches pixel 19 but not 20, so nothing is painted one pixel
      // past the stated size.
      var rect = Draw(g => g.DrawRect(new Rectangle(10, 10, 10, 10), Color.Black));
      Assert.Equal(Color.Black.ToArgb(), rect.GetPixel(19, 19).ToArgb());
      Assert.Equal(Color.White.ToArgb(), rect.GetPixel(20, 20).ToArgb());

      // (5,5) lies between the outer and inner rectangles and gets red; (20,20) lies inside the
      // inner one and keeps the white background.
      var ring = Draw(g => g.FillSolidRectRing(new Rectangle(0, 0, 40, 40), new Rectangle(10, 10, 20, 20), Color.Red));
      Assert.Equal(Color.Red.ToArgb(), ring.GetPixel(5, 5).ToArgb());
      Assert.Equal(Color.White.ToArgb(), ring.GetPixel(20, 20).ToArgb());

      var ellipse = Draw(g => g.FillEllipse(new Rectangle(0, 0, 40, 40), Color.Blue));
      Assert.Equal(Color.Blue.ToArgb(), ellipse.GetPixel(20, 20).ToArgb());
      // The corner pixel lies outside the ellipse inscribed in the 40x40 square.
      Assert.Equal(Color.White.ToArgb(), ellipse.GetPixel(1, 1).ToArgb());

      using (var img = Draw(g => g.Clear(Color.Black))) {
        // The 40x40 black image is drawn into a 10x10 target at half alpha over white, giving a
        // grey near 128; pixel (15,15) is outside the target and stays white.
        var half = Draw(g => g.DrawImgAlpha(img, new Rectangle(0, 0, 10, 10), 0.5f));
        Assert.InRange(half.GetPixel(5, 5).R, 120, 135);
        Assert.Equal(Color.White.ToArgb(), half.GetPixel(15, 15).ToArgb());
      }
      using (var img = Draw(g => g.Clear(Color.White))) {
        // A white image drawn over black with these arguments must come out near mid grey; the 120
        // to 135 range allows for rounding.
        var dim = Draw(g => { g.Clear(Color.Black); g.DrawImgAlpha(img, Point.Empty, 1f, 0.5f); });
        Assert.InRange(dim.GetPixel(5, 5).R, 120, 135);
      }

      using (var font = new Font(FontFamily.GenericSansSerif, 10)) {
        // Right alignment puts all ink in columns 21 to 39 and leaves columns 0 to 14 blank.
        var right = Draw(g => g.DrawText("ab", font, Color.Black, new Rectangle(0, 0, 40, 40), ContentAlignment.MiddleRight));
        Assert.True(Ink(right, 21, 40));
        Assert.False(Ink(right, 0, 15));

        var cut = Draw(g => {
          // Text wider than the 30-pixel box must be clipped to it, so no ink may appear from
          // column 31 on.
          using (var sf = ControlPaintEx.CreateStringFormat(ContentAlignment.MiddleCenter, false))
            g.DrawStringEx("WWWWWWWWWW", font, Brushes.Black, new Rectangle(0, 0, 30, 40), sf);
        });
        Assert.True(Ink(cut, 0, 31));
        Assert.False(Ink(cut, 31, 40));
        // An empty string draws nothing anywhere.
        Assert.False(Ink(Draw(g => g.DrawStringEx("", font, Brushes.Black, new Rectangle(0, 0, 30, 40), new StringFormat())), 0, 40));
      }
    }

    [Fact]
    public void RectUtils_CenterAndModify()
    {
      // Centring 20x10 in 100x100 gives left (100-20)/2 = 40 and top (100-10)/2 = 45.
      Assert.Equal(new Rectangle(40, 45, 20, 10), RectUtils.CenterRect(new Rectangle(0, 0, 20, 10), new Rectangle(0, 0, 100, 100)));
      // The arguments adjust left, right, top and bottom in that order: left 10+1 = 11, right 30-3
      // = 27, top 10+2 = 12, bottom 40-4 = 36.
      Assert.Equal(Rectangle.FromLTRB(11, 12, 27, 36), RectUtils.RectModify(Rectangle.FromLTRB(10, 10, 30, 40), 1, 3, 2, 4));
    }

    [Fact]
    public void ResUtils_TextStreamsAndList()
    {
      Assert.Equal("Hello, resource", ResUtils.GetString("sub/hello.txt", typeof(UtilTests)).Trim());
      // The assembly-name overload finds the same resource despite backslashes and different
      // letter case.
      Assert.Equal("Hello, resource", ResUtils.GetString("SUB\\Hello.TXT", "Tests", 1252).Trim());
      Assert.Null(ResUtils.GetStreamSafe("none.txt", typeof(UtilTests)));
      // GetStream throws instead of returning null, and its message names the resources that do
      // exist.
      var x = Assert.Throws<Exception>(() => ResUtils.GetStream("none.txt", typeof(UtilTests)));
      Assert.Contains("sub.hello.txt", x.Message);

      // The "sub." prefix filter matches one resource, and each entry splits into full name, bare
      // name and extension.
      var info = ResUtils.GetResFileNames(typeof(UtilTests), "sub.").Single();
      Assert.Equal(new[] { "sub.hello.txt", "hello", "txt" }, new[] { info.FullName, info.Name, info.Ext });
      Assert.Equal(13, ResUtils.GetResFileNames(typeof(Wortschatz.FormCard), null).Length);
      // A non-type, non-string argument and an unknown assembly name both give null rather than
      // throwing.
      Assert.Null(ResUtils.GetResFileNames(42, null));
      Assert.Null(ResUtils.GetResFileNames("No.Such.Assembly", null));
    }

    [Fact]
    public void FileUtils_TextFilesFoldersAndTemplates()
    {
      string file = Path.Combine(Tmp, "new", "deep", "ru.txt");
      // Cleared first so the save below starts from a missing file; the nested folders are not
      // created here, so on a fresh run the save has to create them.
      FileUtils.DeleteFileSafe(file);
      FileUtils.SaveTextFile1251(file, "Привет");
      // Six characters give six bytes because code page 1251 stores one byte per character.
      Assert.Equal(6, File.ReadAllBytes(file).Length);
      Assert.Equal("Привет", FileUtils.LoadTextFile1251(file));

      File.SetAttributes(file, FileAttributes.ReadOnly);
      // EnsureFileWritable must clear the ReadOnly flag.
      FileUtils.EnsureFileWritable(file);
      Assert.Equal((FileAttributes)0, File.GetAttributes(file) & FileAttributes.ReadOnly);
      FileUtils.DeleteFileSafe(file);
      // A second delete of the now missing file must not throw.
      FileUtils.DeleteFileSafe(file);
      Assert.False(File.Exists(file));

      Assert.Null(FileUtils.GetTemplateFileName(".no-such-ext"));
      // Registers a test extension whose ShellNew template points to a file that does not exist,
      // so the lookup reaches the not-found error.
      using (var key = Registry.ClassesRoot.CreateSubKey(".wortschatz-test"))
        key.CreateSubKey("ShellNew").SetValue("FileName", "missing.wdt");
      try {
        var x = Assert.Throws<Exception>(() => FileUtils.GetTemplateFileName(".wortschatz-test"));
        Assert.Equal("Template file 'missing.wdt' not found", x.Message);
      } finally {
        Registry.ClassesRoot.DeleteSubKeyTree(".wortschatz-test");
      }
    }

    [Fact]
    public void FileUtils_UniqueTempFiles()
    {
      Directory.CreateDirectory(Tmp);
      string first = Path.Combine(Tmp, "report.log");
      File.Delete(first);

      // With report.log deleted, the first call gets the plain name without any suffix.
      Assert.Equal(first, FileUtils.CreateTmpFileWithUniqueName(Tmp, "report", ".log", true));
      // With a suffix length of 2 and separator "-", the name gets a dash and two hex digits, as
      // the pattern checks.
      string second = FileUtils.CreateTmpFileWithUniqueName(Tmp, "report", ".log", true, 2, "-");
      Assert.Matches("report-[0-9a-f]{2}\\.log$", second);
      Assert.Throws<ArgumentException>(() => FileUtils.CreateTmpFileWithUniqueName(9, (s, f) => s));
      // A missing folder is thrown straight away rather than retried.
      Assert.Throws<DirectoryNotFoundException>(() => FileUtils.CreateTmpFileWithUniqueName(Path.Combine(Tmp, "no", "dir"), "a", "b", false));
      // A name too long fails on every try, so it is thrown instead of retried for ever.
      var tooLong = Task.Run(() => FileUtils.CreateTmpFileWithUniqueName(Tmp, new string('n', 300), "b", false));
      // Wait wraps the task's exception in an AggregateException; if the call looped instead, Wait
      // would time out after 10 seconds and return false, and Assert.Throws would fail.
      Assert.IsType<PathTooLongException>(Assert.Throws<AggregateException>(() => tooLong.Wait(10000)).InnerException);

      string name;
      // Disposing the returned object deletes the file it created.
      using (var tmp = FileUtils.CreateTmpFile("wortschatz", "tmp")) {
        name = tmp.Name;
        Assert.True(File.Exists(name));
      }
      Assert.False(File.Exists(name));

      using (var ss = new StringStreamer("über"))
        Assert.Equal("über", ss.ToString());
    }

    [Fact]
    public void PathUtils_RelativeCombinedAndValidNames()
    {
      string sep = Path.DirectorySeparatorChar.ToString();
      // Matching ignores letter case and collapses the doubled slash, and the result uses the
      // platform separator: from /a/d, the path /a/b/c is one level up and then b/c.
      Assert.Equal(".." + sep + "b" + sep + "c", PathUtils.GetRelativeFolder("/a/b/c", "/A//d"));
      Assert.Equal("", PathUtils.GetRelativeFolder("/a/b", "/a/b/"));
      // An input that is already relative is returned unchanged.
      Assert.Equal("x/y", PathUtils.GetRelativeFolder("x/y", "/a"));
      // A path containing ".." is rejected instead of being resolved.
      Assert.Throws<ArgumentException>(() => PathUtils.GetRelativeFolder("/a/../b", "/a/c"));
      Assert.Equal(".." + sep + "f.txt", PathUtils.GetRelativePath("/a/f.txt", "/a/b"));

      // From /x/y/z, "../.." climbs to /x, and q/f.txt is appended to that.
      Assert.Equal("/x/q/f.txt", PathUtils.CombinePaths("../../q/f.txt", "/x/y/z"));
      Assert.Equal("/r/f.txt", PathUtils.CombinePaths("/r/f.txt", "/x"));
      // From /x, two levels up would go above the root, so this throws.
      Assert.Throws<DirectoryNotFoundException>(() => PathUtils.CombinePaths("../../f.txt", "/x"));
      // The trailing slash on the base does not count as an extra level: /x/y/ up one is /x.
      Assert.Equal("/x/f.txt", PathUtils.CombinePaths("../f.txt", "/x/y/"));
      Assert.Equal("f.txt", PathUtils.CombinePaths("f.txt", null));
      string f = Path.Combine(Path.GetDirectoryName(AppEnv.StartupPath.TrimEnd('/')), "f.txt");
      // Relative and combine must round-trip a file in the parent of the startup folder.
      Assert.Equal(f, PathUtils.CombinePaths(PathUtils.GetRelativePath(f, AppEnv.StartupPath), AppEnv.StartupPath));

      Assert.Equal("/base/f.txt", PathUtils.GetFullPathName("f.txt", "/base"));
      Assert.Equal("/f.txt", PathUtils.GetFullPathName("/f.txt", "/base"));
      Assert.Equal("", PathUtils.GetFullPathName(""));

      // Surrounding spaces are trimmed and the slash becomes an underscore.
      Assert.Equal("a_b", " a/b ".GetValidFileName());
      // The path variant keeps slashes and replaces only the NUL character.
      Assert.Equal("a/b_c", "a/b\0c".GetValidPathName());
    }

    [Fact]
    public void SmallHelpers_Math2StringsAndUrls()
    {
      // These cases clamp into the range: 9 becomes 5, 0.5 becomes 1.5, and -3 becomes 1.
      Assert.Equal(5, Math2.RangeLo(9, 1, 5));
      Assert.Equal(1.5, Math2.RangeLo(0.5, 1.5, 2));
      Assert.Equal(1, Math2.RangeHi(-3, 1, 5));
      Assert.Equal(3, Math2.Round(2.6));
      Assert.Equal(2, 2.4f.ToIntRound());
      Assert.Equal(3, 2.1f.ToIntCeiling());

      // An empty base yields the second part alone, with no separator.
      Assert.Equal("b", "".PathCombine("b"));
      Assert.Equal("a" + Path.DirectorySeparatorChar + "b", "a".PathCombine("b"));
      Assert.Equal("f", "/x/f.txt".PathGetFileNameWithoutExtension());
      Assert.Equal("http://h/p", "http://h".UrlCombine("p"));
      // A trailing slash on the base is not doubled, and a null part returns the base unchanged.
      Assert.Equal("http://h/p", "http://h/".UrlCombine("p"));
      Assert.Equal("http://h", "http://h".UrlCombine(null));
      // A part with a leading slash is rejected.
      Assert.Throws<ArgumentException>(() => "http://h".UrlCombine("/p"));

      Assert.Equal("", ((object)null).ToStringSafe());
      Assert.Equal("12", 12.ToStringSafe());
    }
  }
}
