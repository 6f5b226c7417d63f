/*
 * Finds and loads dictionary files, which are zip archives with the wdt extension kept under the
 * Dictionaries folder, each holding one XML document. LoadFile checks that the file exists,
 * unpacks and parses the XML through ReadXmlFromZip, then passes it to ParseXmlDoc. ParseXmlDoc
 * pushes the content into the given Dictionaries object and fills the caller's DictInfo. Known
 * failures come back as a localized message from App.ResMan and success comes back as null, so
 * callers test the returned string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ZalsaTro.Collections;
using ZalsaTro.IO;
using ZalsaTro.Strings;
using ZalsaTro.Xml;

namespace Wortschatz
{
    static class Files
    {
        /// <summary>
        /// Формат файла словаря
        /// </summary>
        public static readonly string FileExt = "wdt";

        /// <summary>
        /// Папка по умолчанию
        /// </summary>
        public static readonly string DefFolder = ZalsaTro.AppEnv.StartupPath.PathCombine( @"Dictionaries" );

        /// <summary>
        /// Список файлов словарей в папке по умолчанию.
        /// </summary>
        /// <returns>SortedList, ключ=путь до файла, значение=имя файла без расширения</returns>
        public static SortedList<string, string> GetFileList()
        {
            // если папка отсутствует, то создаем её
            FileUtils.EnsureFolderExist( DefFolder );

            // ищем файлы словаря
            IEnumerable<string> dictMan = Directory.EnumerateFiles( DefFolder, "*.{0}".FormatF( FileExt ), SearchOption.AllDirectories );

            // конвертируем в словарь
            var dict = dictMan.Select( f => new { key = f, value = f.PathGetFileNameWithoutExtension() } ).ToDictionary( pair => pair.key, pair => pair.value );

            // Keys are full paths, which are unique even when files in different subfolders share
            // a name, and the list is sorted by path.
            return new SortedList<string, string>( dict );
        } // GetFileList
        

        /// <summary>
        /// Загружает файл
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string LoadFile( string filename, Dictionaries dictionaries, ref DictInfo dictInfo )
        {
            // проверка существования файла
            if( !File.Exists( filename ) ) return App.ResMan.GetString( "DictNotFound" );

            // Lets the window process pending messages before the archive is read, so the
            // interface can repaint during loading.
            Application.DoEvents(); // это замедляет процесс, но он всё равно быстрый ( нужно для обновления GUI )

            XDocument xdoc;
            // A non-null result is an error message; loading stops there and dictionaries is left
            // untouched.
            string retVal = ReadXmlFromZip( filename, out xdoc );
            if( retVal != null ) return retVal;

            // читаем содержимое файла
            retVal = ParseXmlDoc( xdoc, filename, dictionaries, ref dictInfo );

            return retVal;
        } // LoadFile

        /// <summary>
        /// Читаем содержимое zipped xml файла
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        static string ReadXmlFromZip( string filename, out XDocument xdoc )
        {
            // Stays null on success, and xdoc then holds the parsed document.
            string retVal = null;
            xdoc = null;
            try
            {
                using( var fs = File.OpenRead( filename ) )
                using( var zf = new ZipFile( fs ) )
                {
                    // Closing the zip file also closes fs, which the outer using disposes as well.
                    zf.IsStreamOwner = true;

                    // архив должен содержать только один файл
                    if( zf.Count == 1 )
                    {
                        // Single cannot fail here, because the count check above allows exactly
                        // one entry.
                        var zipEntry = zf.Cast<ZipEntry>().Single();

                        var izs = zf.GetInputStream( zipEntry );

                        try
                        {
                            xdoc = XDocument.Load( izs );
                        }
                        catch( XmlException )
                        {
                            // The archive opened but its entry is not well-formed XML.
                            retVal = App.ResMan.GetString( "WrongDictFormat" );
                        }
                    }
                    else
                    {
                        // Archives with zero entries or with more than one are rejected.
                        retVal = App.ResMan.GetString( "WrongDictContent" );
                    }
                }
            }
            catch( ZipException )
            {
                // Only zip errors are turned into a message; other exceptions from opening or
                // reading the file reach the caller.
                retVal = App.ResMan.GetString( "WrongFileFormat" );
            }

            return retVal;
        }  // ReadXmlFromZip

        /// <summary>
        /// Читаем содержимое xml-документа словаря
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="filename"></param>
        /// <param name="dictionaries"></param>
        /// <returns></returns>
        static string ParseXmlDoc( XDocument xdoc, string filename, Dictionaries dictionaries, ref DictInfo dictInfo )
        {
            string retVal = null;

            var root = xdoc.Element( "dictionary" );
            // A missing dictionary root element is reported the same way as unreadable XML.
            if( root == null ) return App.ResMan.GetString( "WrongDictFormat" );

            // пример версии: 1.0
            bool isVersionOk = CheckDictVersion( root.GetAttributeValue( "version" ) );
            // The version check comes before any content is added, so a rejected file changes
            // nothing in dictionaries.
            if( !isVersionOk ) return App.ResMan.GetString( "WrongDictVersion" );

            // считывание содержимого
            var xelCon = root.Element( "content" );
            // A missing content element still calls AddContent, with an empty string.
            dictionaries.AddContent( xelCon == null ? "" : xelCon.Value );

            
            // считывание заголовка
            var xelInfo = root.Element( "info" );
            var xelTitle = xelInfo != null ? xelInfo.Element( "title" ) : null;
            // Without an info or title element, the title falls back to the localized NoDictTitle
            // text.
            dictInfo.Title = xelTitle == null ? App.ResMan.GetString( "NoDictTitle" ) : xelTitle.Value;
            dictInfo.Path = filename;

            // список категорий
            var categories = dictionaries.GetDictCategories();
            // Categories are read only after AddContent, so the new content's categories are
            // included.
            dictInfo.Categories = categories.ToStringDelimited(", ");


            // дополнительные данные (описание, автор, лицензия..)            
            if( xelInfo != null )
            {
                var xelInfoKid = xelInfo.Element( "description" );
                dictInfo.Description = xelInfoKid == null ? null : xelInfoKid.Value;

                xelInfoKid = xelInfo.Element( "author" );
                dictInfo.Author = xelInfoKid == null ? null : xelInfoKid.Value;

                xelInfoKid = xelInfo.Element( "version" );
                dictInfo.Version = xelInfoKid == null ? null : xelInfoKid.Value;

                xelInfoKid = xelInfo.Element( "updated" );
                dictInfo.Updated = xelInfoKid == null ? null : xelInfoKid.Value;

                xelInfoKid = xelInfo.Element( "license" );
                dictInfo.License = xelInfoKid == null ? null : xelInfoKid.Value;

                xelInfoKid = xelInfo.Element( "language" );
                // Source and target languages come from attributes of the language element and are
                // set only when that element exists.
                if( xelInfoKid != null )
                {
                    dictInfo.LangSource = xelInfoKid.GetAttributeValue( "source" );
                    dictInfo.LangTarget = xelInfoKid.GetAttributeValue( "target" );
                }
            }

            // Always null at this point, since every failure above returns early.
            return retVal;
        } // ParseXmlDoc

        static bool CheckDictVersion( string version )
        {
            string[] supportedVersions = { "1.0" };
            // Only an exact match counts: "1.0" is accepted, while "1", "1.00" and "1.1" are
            // rejected.
            return supportedVersions.IndexOf( version ) >= 0;
        }

    }
}
