/*
 * One dictionary entry's fields, which ControlCard formats into its two display blocks.
 */
namespace Wortschatz
{
    class WordData
    {
        public string Text, Info, Transcription, TextTranslation, Category, Comment;
        public bool IsSystem = false;
    }
}
