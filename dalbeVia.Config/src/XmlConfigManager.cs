/*
 * Reads and writes tagged members of IConfigClass objects to one XML file per document name,
 * caching parsed documents. ReadObject applies the object's defaults, loads or generates the
 * document through GetDocument, then applies the elements named after the type and its base types,
 * base first. A missing file is generated by WriteDefaultConfig from the types registered under
 * that document name unless NoGeneration is set. Each member is stored as child elements named
 * after the member, inside an optional group element, with a Type attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using dalbeVia.Core;

namespace dalbeVia.Config;

/// <summary>
/// An XML implementation of <see cref="ConfigManager{T}"/>.
/// </summary>
public sealed class XmlConfigManager<T> : ConfigManager<T>
    where T : ConfigVariableBase
{
    #region Fields

    /// <summary>
    /// Parsed documents keyed by document name; ClearCache empties it, so the next read loads the
    /// file from disk again.
    /// </summary>
    private readonly Dictionary<string, XDocument> _Documents;

    #endregion // Fields


    #region Properties

    public override string FileExtension => @".xml";

    #endregion // Properties


    #region Constructors

    /// <summary>
    /// ConfigDir is prefixed to file names with no separator added, e.g. "Cfg" and "Game" give
    /// "CfgGame.xml", so a folder needs a trailing slash.
    /// </summary>
    public XmlConfigManager() : this(ConfigHelper.DEFAULT_CONFIG_DIR) { }

    public XmlConfigManager(string InConfigDir) : base(InConfigDir)
    {
        _Documents = new Dictionary<string, XDocument>();
    }

    #endregion // Constructors


    #region Methods
    
    public override void ClearCache()
    {
        _Documents.Clear();
    }

    public override void ReadObject(Type InType, IConfigClass InObject)
    {
        if (InType == null)
            throw new ArgumentNullException(nameof(InType));

        if (InObject == null)
            throw new ArgumentNullException(nameof(InObject));

        // Defaults go in first, so members with no matching XML element keep their default values.
        InObject.SetConfigDefaults(this);
        
        List<XElement> elementList = GetElementList(InType);

        // When no element exists for this type or any base type, the object's current values are
        // appended under the root and the file is saved.
        if ((elementList == null || elementList.Count <= 0) && !NoGeneration)
        {
            WriteConfigType(InObject, null, null,true);
        }
        
        // elementList runs from the type itself to its furthest base, so iterating backwards
        // applies base-class elements first and lets the derived type's element override them.
        if (elementList != null)
            for (var i = elementList.Count - 1; i >= 0; i--)
                ReadConfigVariables(InObject, elementList[i], GetConfigVariables(InType));
    }

    public override void WriteObject(IConfigClass InObject)
    {
        if (InObject == null)
            throw new ArgumentNullException(nameof(InObject));
            
        // The first entry belongs to the most derived type in the chain that has an element; with
        // no element nothing is written, because WriteObject never creates one.
        List<XElement> elementList = GetElementList(InObject.GetType());
            
        if (elementList != null && elementList.Count > 0)
            WriteConfigType(InObject, null, elementList[0], true);
    }

    #endregion // Methods


    #region Methods - Helpers

    private XDocument GetDocument(Type InConfigType, bool InReload)
    {
        string documentName = GetDocumentName(InConfigType);

        if (!InReload && _Documents.TryGetValue(documentName, out XDocument document))
            return document;

        string fileName = GetFileName(documentName);

        // Writes a default value if file does not exist.
        if (!File.Exists(fileName))
        {
            Log.Default.WriteLine($"{fileName} not found!");

            // A null document makes ReadObject and WriteObject skip the type.
            if (NoGeneration)
                return null;

            Directory.CreateDirectory(ConfigDir);
            // Fills the new file with the defaults of the types registered under this document
            // name before it is loaded below.
            WriteDefaultConfig(documentName, fileName);
        }

        using (XmlReader reader = XmlReader.Create(fileName, XmlConfigHelper.ReaderSettings))
        {
            try
            {
                document = XDocument.Load(reader);
            }
            catch (Exception e)
            {
                // A parse failure returns null without caching, so the next call tries the file
                // again.
                Log.Default.WriteLine($"{fileName}: {e.Message}", ELogType.Error);
                return null;
            }

            _Documents.Add(documentName, document);
            Log.Default.WriteLine($"{fileName} loaded successfully!");
            return document;
        }
    }

    private List<XElement> GetElementList(Type InType)
    {
        XDocument document = GetDocument(InType, false);

        if (document == null)
            return null;

        XElement element = document.Elements().First();

        if (element == null)
            return null;

        var result = new List<XElement>();

        // Walks from InType up through each base type to object, collecting the first root child
        // named after each; e.g. for B deriving from A, the list holds B's element and then A's,
        // skipping either one if it is absent.
        do
        {
            XElement typeElement = element.Elements(GetTypeName(InType)).FirstOrDefault();

            if (typeElement != null)
                result.Add(typeElement);

            InType = InType.BaseType;
        } while (InType != null);

        return result;
    }

    private XElement GetGroupElement(XElement InParent, string InGroup)
    {
        XElement result = InParent;

        if (!string.IsNullOrEmpty(InGroup))
        {
            // A named group is found or created, even during reads, which can add an empty group
            // to the cached document.
            result = InParent.Elements(InGroup).FirstOrDefault();

            if (result == null)
            {
                result = new XElement(InGroup);
                InParent.Add(result);
            }
        }

        return result;
    }

    private string GetFileName(string InDocumentName)
    {
        return ConfigDir + InDocumentName + FileExtension;
    }

    private string GetTypeName(Type InType)
    {
        var result = InType.Name;

        // Nested types get their declaring types prefixed with dots, e.g. Inner declared inside
        // Outer becomes "Outer.Inner".
        while (InType.IsNested)
        {
            InType = InType.DeclaringType;
            result = InType.Name + @"." + result;
        }

        return result;
    }

    private void ReadConfigVariables(object InObject, XElement InElement, List<ConfigVariableInfo> InConfigVars)
    {
        foreach (ConfigVariableInfo it in InConfigVars)
        {
            var values = new List<object>();
            IEnumerable<XElement> variables =
                GetGroupElement(InElement, it.CVB.Group).Elements(it.MI.Name);

            Type variableType = it.MI.GetVariableType();
            Type reflectedType = ConfigHelper.GetReflectedType(variableType);

            foreach (XElement variable in variables)
            {
                Type actualVariableType = reflectedType;
                XAttribute attribute = variable.Attribute(XmlConfigHelper.TypeAttributeName);

                // A Type attribute that resolves overrides the declared type, so subclass values
                // read back as themselves; an unresolved name falls back to the declared element
                // type.
                if (attribute != null)
                {
                    Type specifiedType = Type.GetType(attribute.Value);

                    if (specifiedType != null)
                        actualVariableType = specifiedType;
                }

                // Primitives, enums and strings are parsed from the element text with the
                // invariant culture; other types are created through ObjectManager and filled
                // recursively.
                if (actualVariableType.IsPrimitive || actualVariableType.IsEnum ||
                    actualVariableType == XmlConfigHelper.StringType)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(actualVariableType);
                    values.Add(converter.ConvertFromInvariantString(variable.Value));
                }
                else
                {
                    var value = ObjectManager.CreateInstance(actualVariableType,
                        ECreateInstanceFlags.NotInNewGameState);
                    ReadConfigVariables(value, variable, GetConfigVariables(actualVariableType));
                    values.Add(value);
                }
            }

            // Without matching elements the member keeps its current value.
            if (values.Count == 0)
                continue;

            // A scalar member takes the first element's value; an array member gets a new array
            // sized to the element count, e.g. three Ports elements give an int[3] for an int[]
            // member.
            if (!variableType.IsArray)
                it.MI.SetVariableValue(InObject, values[0]);
            else
            {
                Array array = Array.CreateInstance(reflectedType, values.Count);

                for (var i = 0; i < array.Length; i++)
                    array.SetValue(values[i], i);

                it.MI.SetVariableValue(InObject, array);
            }
        }
    }

    private void WriteConfigType(IConfigClass InObject, XDocument InDoc, XElement InElement, bool ShouldSave)
    {
        Type objectType = InObject.GetType();
        string documentName = GetDocumentName(objectType);

        // The target document comes from InDoc, else from the element's owner, else from
        // GetDocument, which may generate the file or fail to load it.
        if (InDoc == null)
        {
            if (InElement != null)
                InDoc = InElement.Document;
            else
                InDoc = GetDocument(objectType, false);

            if (InDoc == null)
                return;
        }

        List<ConfigVariableInfo> variables = GetConfigVariables(objectType);
        if (variables.Count == 0)
            return;

        // An existing element loses its children and attributes and is rewritten in place;
        // otherwise a new element named after the type is appended to the root.
        if (InElement != null)
        {
            InElement.RemoveAll();
        }
        else
        {
            InElement = new XElement(GetTypeName(objectType));
            InDoc.Elements().First().Add(InElement);
        }

        WriteConfigVariables(InObject, InElement, variables);

        if (ShouldSave)
            SaveDocument(InDoc, GetFileName(documentName));
    }

    private void WriteConfigVariables(object InObject, XElement InElement, List<ConfigVariableInfo> InConfigVars)
    {
        foreach (ConfigVariableInfo it in InConfigVars)
        {
            object value = it.MI.GetVariableValue(InObject);
            if (value == null)
                continue;

            Type variableType = it.MI.GetVariableType();
            // A scalar is wrapped in a one-element array so both cases share the loop below.
            Array array = variableType.IsArray ? value as Array : new object[] { value };

            if (array == null)
                continue;

            XElement parentGroup = GetGroupElement(InElement, it.CVB.Group);
            Type reflectedType = ConfigHelper.GetReflectedType(variableType);

            foreach (var item in array)
            {
                // Null items are skipped, so three items with one null are written as two elements
                // and read back as a two-item array.
                if (item == null)
                    continue;

                var itemElement = new XElement(it.MI.Name);
                parentGroup.Add(itemElement);

                Type actualVariableType = item.GetType();

                if (actualVariableType.IsPrimitive || actualVariableType.IsEnum ||
                    actualVariableType == XmlConfigHelper.StringType)
                {
                    itemElement.Add(item);
                }
                else
                {
                    WriteConfigVariables(item, itemElement,
                        GetConfigVariables(actualVariableType));
                }

                // When the runtime type differs from the declared element type, the assembly's
                // full name is appended so Type.GetType can resolve it on read.
                var attribute = new XAttribute(XmlConfigHelper.TypeAttributeName, actualVariableType.FullName);

                if (actualVariableType != reflectedType)
                    attribute.Value += $", {actualVariableType.Assembly.FullName}";

                itemElement.Add(attribute);
            }
        }
    }

    private void WriteDefaultConfig(string InDocumentName, string InFileName)
    {
        if (!RegisteredTypes.TryGetValue(InDocumentName, out HashSet<Type> registeredTypes))
            return;

        // Reuses a cached document if one exists; otherwise starts one with a declaration and a
        // root named after the document.
        if (!_Documents.TryGetValue(InDocumentName, out XDocument doc))
        {
            doc = new XDocument { Declaration = new XDeclaration(@"1.0", @"utf-8", @"yes") };
            doc.Add(new XElement(InDocumentName));
        }

        Log.Default.WriteLine($"Generating {InDocumentName} Config...");

        foreach (Type type in registeredTypes)
        {
            if (ObjectManager.CreateInstance(type,
                    ECreateInstanceFlags.NoInitializerCall | ECreateInstanceFlags.NoConstructorCall | ECreateInstanceFlags.NotInNewGameState) is IConfigClass
                inst)
            {
                inst.SetConfigDefaults(this);
                // Each instance is appended without saving; the whole document is saved once after
                // the loop.
                WriteConfigType(inst, doc, null, false);
            }
        }

        SaveDocument(doc, InFileName);
    }

    private static void SaveDocument(XDocument InDoc, string InFileName)
    {
        // InDoc's root is placed in a new document carrying a UTF-8 declaration, which is then
        // written with the tab-indented writer settings.
        var doc = new XDocument { Declaration = new XDeclaration(@"1.0", @"utf-8", @"yes") };
        doc.Add(InDoc.Root);

        using (XmlWriter writer = XmlWriter.Create(InFileName, XmlConfigHelper.WriterSettings))
        {
            doc.Save(writer);
            Log.Default.WriteLine($"{InFileName} saved!");
        }
    }

    #endregion
}
