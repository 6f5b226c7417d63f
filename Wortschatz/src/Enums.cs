using System;

namespace Wortschatz
{
    /// <summary>
    /// Тип системного сообщения
    /// </summary>
    public enum SystemMsgType
    {
        /// <summary>
        /// Tells how serious a system message is.
        /// </summary>
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Порядок показа слов
    /// </summary>
    public enum ShowOrder
    {
        /// <summary>
        /// Случайное
        /// </summary>
        Random,

        /// <summary>
        /// По порядку
        /// </summary>
        Sequentially,
    }

    /// <summary>
    /// Поля для поиска слов
    /// </summary>
    public enum SearchFields
    {
        /// <summary>
        /// По слову
        /// </summary>
        Text,

        /// <summary>
        /// По переводу
        /// </summary>
        TextTranslation,
    }
}
