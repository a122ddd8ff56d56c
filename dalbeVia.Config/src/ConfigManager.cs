using System;
using System.Collections.Generic;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Config;

/// <summary>
///     Base Config Manager class used to maintain and save settings into files.
/// </summary>
/// <typeparam name="T">ConfigVariableBase-derived Attribute used to mark class variables for easy serialization.</typeparam>
public abstract class ConfigManager<T> : IObjectInitializer, IDisposable where T : ConfigVariableBase
{
    #region Fields

    /// <summary>
    /// Maps a document name to the concrete config classes stored in it; filled only by
    /// RegisterType, so an unregistered type is never read.
    /// </summary>
    private Dictionary<string, HashSet<Type>> _RegisteredTypes;
    /// <summary>
    /// Per-type cache of marked members, filled on first request and never invalidated, including
    /// by ClearCache.
    /// </summary>
    private readonly Dictionary<Type, List<ConfigVariableInfo>> _ConfigVariables;

    #endregion // Fields


    #region Properties

    /// <summary>
    ///     File extension of the config documents
    /// </summary>
    public virtual string FileExtension => string.Empty;

    /// <summary>
    ///     <see cref="ConfigManager{T}" /> will use this folder to look for config documents.
    /// </summary>
    public string ConfigDir { get; protected set; }

    public bool IsDisposed { get; protected set; }

    /// <summary>
    ///     If true, it'll make sure <see cref="ConfigManager{T}" /> won't generate new settings.
    /// </summary>
    public bool NoGeneration { get; set; }

    /// <summary>
    /// Exposes the registration map so the XML manager can generate defaults for every type sharing
    /// a document.
    /// </summary>
    protected Dictionary<string, HashSet<Type>> RegisteredTypes => _RegisteredTypes;

    #endregion // Properties


    #region Methods

    /// <summary>
    ///     Clears all cached data.
    /// </summary>
    public abstract void ClearCache();

    /// <summary>
    /// Standard dispose pattern: the object manager registration is released here, and no finalizer
    /// work remains afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Retrieves a list of all Info of config variables defined in the given <paramref name="InConfigType" />.
    /// </summary>
    public List<ConfigVariableInfo> GetConfigVariables(Type InConfigType)
    {
        // Cached lists are returned as the same instance, so callers must not modify them.
        if (_ConfigVariables.TryGetValue(InConfigType, out List<ConfigVariableInfo> configVariables))
            return configVariables;

        const BindingFlags bindingFlag =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // Both public and non-public instance fields and properties are scanned, so private
        // members can be stored too.
        MemberInfo[] variables = InConfigType.GetVariables(bindingFlag, bindingFlag);
        configVariables = new List<ConfigVariableInfo>();
        
        foreach (MemberInfo variable in variables)
        {
            // Only members marked with T are kept, and members whose type is itself a config class
            // are skipped, so nested config classes are not stored inline.
            if (variable.GetCustomAttribute(typeof(T), true) is ConfigVariableBase attribute && ConfigHelper.IsValidConfigType(variable))
                configVariables.Add(new ConfigVariableInfo(variable, attribute));
        }

        _ConfigVariables.Add(InConfigType, configVariables);
        return configVariables;
    }

    /// <inheritdoc />
    public void InitializeObject(Type InType, object InObject)
    {
        if (InType == null)
            throw new ArgumentNullException(nameof(InType));

        if (InObject == null)
            throw new ArgumentNullException(nameof(InObject));

        // Objects that are not config classes are ignored rather than rejected, since this runs
        // for every created object.
        if (!ConfigHelper.InterfaceType.IsAssignableFrom(InType))
            return;

        string documentName = GetDocumentName(InType);

        // A config class from an assembly that was never registered is left untouched.
        if (!_RegisteredTypes.TryGetValue(documentName, out HashSet<Type> registeredTypes) ||
            !registeredTypes.Contains(InType))
            return;

        ReadObject(InType, InObject as IConfigClass);
    }

    /// <summary>
    ///     Adds types defined in <paramref name="InAssembly" /> into <see cref="ConfigManager{TAttribute}" />.
    /// </summary>
    public void RegisterAssembly(Assembly InAssembly)
    {
        if (InAssembly == null)
            throw new ArgumentNullException(nameof(InAssembly));

        // GetTypes throws if any type in the assembly cannot be loaded, leaving earlier types
        // registered and later ones not.
        Type[] types = InAssembly.GetTypes();

        foreach (Type type in types)
            RegisterType(type);
    }

    /// <summary>
    ///     Reads configs into the given <paramref name="InObject" />.
    /// </summary>
    public void ReadObject<ConfigType>(ConfigType InObject) where ConfigType : IConfigClass
    {
        // Uses the static type argument, not the runtime type, to choose which stored section is
        // read.
        ReadObject(typeof(ConfigType), InObject);
    }

    /// <summary>
    ///     Reads configs of the given <paramref name="InType" /> into the given <paramref name="InObject" />.
    /// </summary>
    public abstract void ReadObject(Type InType, IConfigClass InObject);

    /// <summary>
    ///     Saves configs of the given <paramref name="InObject" /> into a file.
    /// </summary>
    public abstract void WriteObject(IConfigClass InObject);

    #endregion // Methods


    #region Constructors and Destructor

    protected ConfigManager() : this(ConfigHelper.DEFAULT_CONFIG_DIR) { }

    protected ConfigManager(string InConfigDir)
    {
        if (InConfigDir == null)
            throw new ArgumentNullException(nameof(InConfigDir));

        ConfigDir = InConfigDir;

        // Registration happens before the dictionaries are assigned, so anything triggered by it
        // must not touch them yet.
        ObjectManager.Register(this);

        _RegisteredTypes = new Dictionary<string, HashSet<Type>>();
        _ConfigVariables = new Dictionary<Type, List<ConfigVariableInfo>>();
    }

    /// <summary>
    ///     Registers a config tagged with <see cref="IConfigClass" />.
    /// </summary>
    /// <param name="InConfigType">Type object of a <see cref="IConfigClass" /> derived object.</param>
    protected virtual void RegisterType(Type InConfigType)
    {
        // Only concrete classes are kept, since default generation has to create an instance of
        // each.
        if (!ConfigHelper.InterfaceType.IsAssignableFrom(InConfigType) || !InConfigType.IsClass ||
            InConfigType.IsAbstract)
            return;

        string documentName = GetDocumentName(InConfigType);

        // A HashSet makes registering the same assembly twice harmless.
        if (_RegisteredTypes.TryGetValue(documentName, out HashSet<Type> registeredTypes))
        {
            registeredTypes.Add(InConfigType);
            return;
        }

        registeredTypes = new HashSet<Type>();
        registeredTypes.Add(InConfigType);
        _RegisteredTypes.Add(documentName, registeredTypes);
    }

    /// <summary>
    ///     Child classes override this method to implement IDisposable pattern.
    /// </summary>
    /// <param name="InDisposing"></param>
    protected virtual void Dispose(bool InDisposing)
    {
        // Repeated calls are no-ops; unregistering only happens on the explicit dispose path.
        if (IsDisposed)
            return;

        if (InDisposing)
            ObjectManager.Unregister(this);

        IsDisposed = true;
    }

    protected string GetAssemblyName(Type InConfigType)
    {
        return InConfigType.Assembly.GetName().Name;
    }

    /// <summary>
    ///     Values of <see cref="ConfigClassSettings.DocumentName" /> will be used instead of assembly names when managing
    ///     documents.
    /// </summary>
    protected string GetDocumentName(Type InConfigType)
    {
        // An empty DocumentName falls back to the assembly name, for example a type in assembly
        // "Game" uses document "Game".
        if (InConfigType.GetCustomAttribute(typeof(ConfigClassSettings), true) is ConfigClassSettings config &&
            !string.IsNullOrEmpty(config.DocumentName))
            return config.DocumentName;

        return GetAssemblyName(InConfigType);
    }

    #endregion // Constructors and Destructors
}
