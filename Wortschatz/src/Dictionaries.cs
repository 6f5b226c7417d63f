/*
 * Holds the parsed word list and the current selection of words. AddContent fills the list from
 * '|'-separated text, and SelectWordsInDict narrows it by category and pattern and rebuilds the
 * enumerator. The two getters then hand out words either at random or in a ring. Init must run
 * before AddContent, and a selection must exist before the getters return anything.
 * GetDictCategories gives the category labels, with localized entries for all words and for
 * uncategorized words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZalsaTro.Strings;
using ZalsaTro.Collections;

namespace Wortschatz
{
  class Dictionaries : IDisposable
  {
    private List<WordData> dictionary;
    private IEnumerable<WordData> selectedWords;
    private IEnumerator<WordData> selectedEnum;

    public void Init()
    {
      dictionary = new List<WordData>();
      selectedWords = null;
      selectedEnum = null;
    }

    public void AddContent(String content)
    {
      // Clearing first makes each call replace the list rather than append to it.
      dictionary.Clear();
      var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
      var dictData = lines.AsParallel().Select(l => {
        Application.DoEvents();
        var cols = l.Split2('|');
        int len = cols.Length;
        // A blank line is no word. Missing trailing columns become empty strings; fields are
        // separated by '|'.
        return l.IsEmptyWS() ? null : new WordData() { 
          Text = cols[0].Trim(), Info = len >= 2 ? cols[1].Trim() : "",
          Transcription = len >= 3 ? cols[2].Trim() : "", TextTranslation = len >= 4 ? cols[3].Trim() : "",
          Category = len >= 5 ? cols[4].Trim() : "", Comment = len >= 6 ? cols[5].Trim() : ""
        };
      }).Where(i => i != null).ToArray();
      dictionary.AddRange(dictData);
    }

    public String[] GetDictCategories()
    {
      // Categories are made distinct and sorted ignoring case, so an empty category, if there is
      // one, comes first.
      var cats = dictionary.Select(i => i.Category).Distinct(StringComparer.InvariantCultureIgnoreCase)
        .OrderBy(i => i, StringComparer.InvariantCultureIgnoreCase);
      var res = new[] { App.ResMan.GetString("AllCategory") }.Concat(cats).ToArray();
      // Example: categories "", "verbs" and "Nouns" give [All, NoCategory, Nouns, verbs]. When no
      // word has a category, the result is just [All].
      if (res.Length == 2 && res[1].IsEmpty()) {
        res = new[] { res[0] };
      } else if (res.Length > 2 && res[1].IsEmpty()) {
        res[1] = App.ResMan.GetString("NoCategory");
      }
      return res;
    }

    public void ResetSelected()
    {
      if (selectedEnum != null) {
        var cnt = selectedWords.Count();
        // A selection with one word or none is left as it is.
        if (cnt > 1) selectedEnum.Reset();
      }
    }

    // выбираем случайное слово, без повторений
    public WordData GetRandomSelectedWord(WordData curMsg)
    {
      if (selectedWords == null) return null;
      var cnt = selectedWords.Count();
      // With one word, that word is returned each time; with none, null.
      if (cnt < 2) return selectedWords.FirstOrDefault();
      var rnd = new Random();
      // Picks among cnt-1 slots and skips over the current word, so the same word is never
      // returned twice in a row; with 5 words, r in 0..3, and current index 2, r 2 becomes 3.
      // A current word outside the selection leaves all cnt slots open.
      int cur = curMsg == null ? -1 : selectedWords.IndexOf(curMsg);
      int r = rnd.Next(0, cur < 0 ? cnt : cnt-1);
      if (cur >= 0 && r >= cur) r++;
      return selectedWords.ElementAt(r);
    }

    // слова в списке выводим по порядку (с кольцом)
    public WordData GetSeqSelectedWord()
    {
      if (selectedEnum == null) return null;
      WordData wordData;
      // Reaching the end resets to the first word, so with words A and B the calls give A, B, A,
      // B.
      if (selectedWords.Count() > 1) {
        if (!selectedEnum.MoveNext()) {
          selectedEnum.Reset();
          selectedEnum.MoveNext();
        }
        wordData = selectedEnum.Current;
      } else {
        wordData = selectedWords.ElementAtOrDefault(0);
      }
      return wordData;
    }

    /// <summary>
    /// Returns four values: the category count (null for all categories), the pattern matches
    /// across the whole dictionary (null for an empty filter), the size of the new selection, and
    /// the dictionary size. Example: 100 words, 20 in the category, 30 matching and 5 in both give
    /// [20, 30, 5, 100]; no category and no filter give [null, null, 100, 100].
    /// </summary>
    public int?[] SelectWordsInDict(String category, String filter, SearchFields field)
    {
      var res = new int?[4];
      // The localized no-category label stands for words whose category is empty.
      var cat = category == App.ResMan.GetString("NoCategory") ? "" : category;
      res[3] = dictionary.Count;
      List<WordData> catWords;
      if (category == App.ResMan.GetString("AllCategory")) {
        catWords = dictionary;
        res[0] = null;
      } else {
        catWords = dictionary.Where(w => w.Category.EqualsCI(cat)).ToList();
        res[0] = catWords.Count;
      }
      List<WordData> filteredWords;
      if (filter.IsEmpty()) {
        filteredWords = dictionary;
        res[1] = null;
      } else {
        filteredWords = dictionary.Where(w => {
          var txt = field == SearchFields.Text ? w.Text : w.TextTranslation;
          return txt.RegexIsMatch(filter, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }).ToList();
        res[1] = filteredWords.Count;
      }
      // The intersection is taken only when both the category and the filter narrow the list.
      // Otherwise the one that narrowed it, or else the whole dictionary, becomes the selection.
      if (res[0].HasValue && res[1].HasValue) {
        selectedWords = catWords.Intersect(filteredWords).ToList();
        res[2] = selectedWords.Count();
        selectedEnum = selectedWords.GetEnumerator();
      } else {
        res[2] = res[0] ?? res[1];
        if (!res[2].HasValue) res[2] = res[3];
        if (res[0].HasValue) selectedWords = catWords;
        else if (res[1].HasValue) selectedWords = filteredWords;
        else selectedWords = dictionary;
        selectedEnum = selectedWords.GetEnumerator();
      }
      return res;
    }

    public void Dispose()
    {
      if (dictionary != null) {
        dictionary.Clear();
        dictionary = null;
      }
      selectedWords = null;
      selectedEnum = null;
    }
  }
}
