/*
 * Plain record of dictionary metadata filled by Files.ParseXmlDoc; that loader never sets
 * WordsCount, so it stays null.
 */
namespace Wortschatz
{
    struct DictInfo
    {
        public string Title;
        public string LangSource;
        public string LangTarget;
        public string Version;
        public string Updated;
        public string Author;
        public string Description;
        public string Categories;
        public string Path;
        public string License;
        public int? WordsCount;
    }
}
