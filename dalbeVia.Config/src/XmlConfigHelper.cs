/*
 * Shared XML reader and writer settings, plus the string type and the attribute name used to tag
 * each serialized value's type.
 */
using System;
using System.Xml;

namespace dalbeVia.Config;

public static class XmlConfigHelper
{
    #region Fields

    public static readonly XmlReaderSettings ReaderSettings =
        new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true }; // For Performance
    /// <summary>
    /// Written files are tab-indented and use the platform's newline characters.
    /// </summary>
    public static readonly XmlWriterSettings WriterSettings =
        new XmlWriterSettings
        {
            NewLineChars = Environment.NewLine, IndentChars = "\t", Indent = true, CheckCharacters = false
        };

    public static readonly Type StringType = typeof(string);
    public static readonly string TypeAttributeName = "Type";

    #endregion // Fields
}
