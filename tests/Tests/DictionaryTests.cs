/*
 * Builds small dictionaries as zipped XML, loads them with Files.LoadFile and checks what
 * Dictionaries then selects, filters and hands out. Each test takes a fresh Dictionaries from
 * NewDictionaries, where TestEnv.Init sets resources, culture and default settings before
 * Dictionaries.Init. Load also requires LoadFile to return null, its success value; any failure
 * returns a localized message. The asserts show SelectWordsInDict returning four counts: words in
 * the chosen category (null for all), words matching the filter (null for an empty one), words
 * selected by both, and words in the dictionary.
 */
using System.IO;
using System.Linq;
using Wortschatz;
using Xunit;

namespace Tests
{
  /// <summary>
  /// W3, W5, W6 below the card: Files reads a .wdt into Dictionaries, which selects and turns words.
  /// </summary>
  public class DictionaryTests
  {
    static Dictionaries NewDictionaries()
    {
      TestEnv.Init();
      var dicts = new Dictionaries();
      dicts.Init();
      return dicts;
    }

    static Dictionaries Load(string content, ref DictInfo info)
    {
      var dicts = NewDictionaries();
      Assert.Null(Files.LoadFile(TestEnv.Wdt("d.wdt", "d.xml", TestEnv.DictXml(content)), dicts, ref info));
      return dicts;
    }

    [Fact]
    public void LoadFile_ReadsInfoAndCategories()
    {
      var info = new DictInfo();
      var dicts = NewDictionaries();
      // Indented as the README's example: the line before </content> holds only white space.
      string path = TestEnv.Wdt("indented.wdt", "german.xml", TestEnv.DictXml("\n" + TestEnv.Words + "\n  "));

      Assert.Null(Files.LoadFile(path, dicts, ref info));

      Assert.Equal("German", info.Title);
      Assert.Equal(path, info.Path);
      Assert.Equal("de", info.LangSource);
      Assert.Equal("en", info.LangTarget);
      Assert.Equal("A. Test", info.Author);
      Assert.Equal("CC0", info.License);
      Assert.Equal("All, animals, home, nature", info.Categories);
      // All five words are selected. With the all-categories entry and an empty filter, the first
      // two counts stay null.
      Assert.Equal(new int?[] { null, null, 5, 5 }, dicts.SelectWordsInDict(TestEnv.Str("AllCategory"), "", SearchFields.Text));
    }

    [Fact]
    public void LoadFile_GivesEachErrorItsMessage()
    {
      var info = new DictInfo();
      var dicts = NewDictionaries();
      string notZip = Path.Combine(Path.GetTempPath(), "wortschatz-tests", "plain.wdt");
      Directory.CreateDirectory(Path.GetDirectoryName(notZip));
      File.WriteAllText(notZip, "no zip here");

      // Each failure has its own message. The cases are a missing path, a file that is no zip, a
      // zip with two entries, broken XML and a wrong root element. A version string "1.00" is also
      // refused, though "1.0" is accepted.
      Assert.Equal(TestEnv.Str("DictNotFound"), Files.LoadFile(notZip + ".missing", dicts, ref info));
      Assert.Equal(TestEnv.Str("WrongFileFormat"), Files.LoadFile(notZip, dicts, ref info));
      Assert.Equal(TestEnv.Str("WrongDictContent"), Files.LoadFile(TestEnv.Wdt("two.wdt", "a.xml", TestEnv.DictXml(""), "b.xml", TestEnv.DictXml("")), dicts, ref info));
      Assert.Equal(TestEnv.Str("WrongDictFormat"), Files.LoadFile(TestEnv.Wdt("bad.wdt", "a.xml", "<dictionary><info>"), dicts, ref info));
      Assert.Equal(TestEnv.Str("WrongDictFormat"), Files.LoadFile(TestEnv.Wdt("root.wdt", "a.xml", TestEnv.DictXml("", root: "words")), dicts, ref info));
      Assert.Equal(TestEnv.Str("WrongDictVersion"), Files.LoadFile(TestEnv.Wdt("ver.wdt", "a.xml", TestEnv.DictXml("", version: "1.00")), dicts, ref info));
    }

    [Fact]
    public void LoadFile_WithoutTitleOrCategories()
    {
      var info = new DictInfo();
      var dicts = NewDictionaries();

      // A dictionary with no info element still loads. The line "zwei", which has no translation,
      // still counts as a word, giving 2.
      Assert.Null(Files.LoadFile(TestEnv.Wdt("bare.wdt", "a.xml", "<dictionary version=\"1.0\"><content>eins|one\nzwei</content></dictionary>"), dicts, ref info));

      Assert.Equal(TestEnv.Str("NoDictTitle"), info.Title);
      Assert.Equal(TestEnv.Str("AllCategory"), info.Categories);
      Assert.Null(info.Author);
      Assert.Equal(new int?[] { null, null, 2, 2 }, dicts.SelectWordsInDict(TestEnv.Str("AllCategory"), "", SearchFields.Text));
    }

    [Fact]
    public void Categories_NameTheEmptyOne()
    {
      var info = new DictInfo();
      var dicts = Load("eins|||one|Zahl\nzwei|||two\nHaus|||house|Zahl", ref info);

      // The all and nameless entries come first, then the named categories.
      Assert.Equal(new[] { TestEnv.Str("AllCategory"), TestEnv.Str("NoCategory"), "Zahl" }, dicts.GetDictCategories());
      // Only "zwei" lacks a category, so the counts are 1 in it, null for the empty filter, and 1
      // selected of 3.
      Assert.Equal(new int?[] { 1, null, 1, 3 }, dicts.SelectWordsInDict(TestEnv.Str("NoCategory"), "", SearchFields.Text));
      Assert.Equal("zwei", dicts.GetSeqSelectedWord().Text);
    }

    [Fact]
    public void Filter_OnWordOrTranslation_AndCategory()
    {
      var info = new DictInfo();
      var dicts = Load(TestEnv.Words, ref info);

      // The filter works as a pattern and ignores case, so "^ha" hits only Haus.
      Assert.Equal(new int?[] { null, 1, 1, 5 }, dicts.SelectWordsInDict(TestEnv.Str("AllCategory"), "^ha", SearchFields.Text));
      Assert.Equal("Haus", dicts.GetSeqSelectedWord().Text);
      Assert.Equal(new int?[] { null, 2, 2, 5 }, dicts.SelectWordsInDict(TestEnv.Str("AllCategory"), "O", SearchFields.TextTranslation));
      // Category "home" holds Haus and Tisch. Over the whole dictionary, "o" matches house and
      // dog, so 2 match the filter but only Haus is in both.
      Assert.Equal(new int?[] { 2, 2, 1, 5 }, dicts.SelectWordsInDict("home", "o", SearchFields.TextTranslation));
      Assert.Equal("Haus", dicts.GetRandomSelectedWord(null).Text);
      // The category name matches regardless of case. With nothing selected, both pickers return
      // null.
      Assert.Equal(new int?[] { 2, 0, 0, 5 }, dicts.SelectWordsInDict("ANIMALS", "xyz", SearchFields.Text));
      Assert.Null(dicts.GetRandomSelectedWord(null));
      Assert.Null(dicts.GetSeqSelectedWord());
    }

    [Fact]
    public void Carousel_RandomNeverRepeats_InOrderWraps()
    {
      var info = new DictInfo();
      var dicts = Load(TestEnv.Words, ref info);
      dicts.SelectWordsInDict(TestEnv.Str("AllCategory"), "", SearchFields.Text);

      // Each draw gets the previous word and must return a different one; 50 draws over five words
      // check this.
      var word = dicts.GetRandomSelectedWord(null);
      for (int i = 0; i < 50; i++) {
        var next = dicts.GetRandomSelectedWord(word);
        Assert.NotSame(word, next);
        word = next;
      }

      // In-order picking gives five distinct words and then wraps to the first. After
      // ResetSelected it starts again at the first.
      var seq = Enumerable.Range(0, 6).Select(i => dicts.GetSeqSelectedWord().Text).ToArray();
      Assert.Equal(5, seq.Take(5).Distinct().Count());
      Assert.Equal(seq[0], seq[5]);
      dicts.ResetSelected();
      Assert.Equal(seq[0], dicts.GetSeqSelectedWord().Text);
    }
  }
}
