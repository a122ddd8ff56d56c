/*
 * Turns files or streams into disposable content objects and owns them until they are unloaded or
 * the manager is disposed. Registering a device also scans that device's assembly and creates one
 * instance of every concrete ContentLoader subclass in it. Content can therefore be loaded only
 * after a device from the loaders' assembly has been registered. Load passes the stream to the
 * first loader that accepts the requested type and tracks what it returns; Unload and Dispose
 * release tracked content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace dalbeVia.Core;

public sealed class ContentManager : CoreDisposable {
  private readonly Dictionary<Type, IContentDevice> _ContentDevices;
  private readonly Dictionary<Type, ContentLoader> _ContentLoaders;
  private readonly List<IDisposable> _ContentList;

  public ContentManager() {
    _ContentDevices = new Dictionary<Type, IContentDevice>();
    _ContentLoaders = new Dictionary<Type, ContentLoader>();
    _ContentList = new List<IDisposable>();
  }

  public T GetDevice<T>() where T : class, IContentDevice {
    // Lookup uses the exact type argument given at registration, so a device registered under its
    // concrete type is not found through a base or interface type.
    if (!_ContentDevices.TryGetValue(typeof(T), out var ContentDevice)) {
      throw new InvalidOperationException();
    }
    return ContentDevice as T;
  }

  public void RegisterDevice<T>(T InDevice) where T : class, IContentDevice {
    if (InDevice == null) {
      throw new ArgumentNullException(nameof(InDevice));
    }
    if (_ContentDevices.TryGetValue(typeof(T), out _)) {
      throw new InvalidOperationException();
    }
    // Loaders are created before the device is stored, so if scanning the assembly throws, the
    // device is left unregistered.
    RegisterAssembly(typeof(T).Assembly);
    _ContentDevices.Add(typeof(T), InDevice);
  }

  public T Load<T>(string InFileName) where T : class, IDisposable {
    return Load<T>(InFileName, null);
  }

  public T Load<T>(string InFileName, ContentOptions InOptions) where T : class, IDisposable {
    if (!File.Exists(InFileName)) {
      throw new FileNotFoundException(InFileName);
    }
    // The stream is disposed once Load returns, so a loader has to finish reading before it
    // returns.
    using var FileStream = new FileStream(InFileName, FileMode.Open, FileAccess.Read);
    return Load<T>(FileStream, InOptions);
  }

  public T Load<T>(Stream InData) where T : class, IDisposable {
    return Load<T>(InData, null);
  }

  public T Load<T>(Stream InData, ContentOptions InOptions) where T : class, IDisposable {
    if (IsDisposed) {
      throw new ObjectDisposedException(nameof(ContentManager));
    }
    foreach (var KeyValuePair in _ContentLoaders) {
      if (KeyValuePair.Value.CanLoad(typeof(T))) {
        // A loader result that is null or is not a T becomes null; it is returned untracked, and
        // the search still stops at this first accepting loader.
        var Result = KeyValuePair.Value.Load(InData, InOptions) as T;
        if (Result != null) {
          _ContentList.Add(Result);
        }
        return Result;
      }
    }
    // Reached when no registered loader accepts T, which includes the case where no device has
    // been registered yet.
    throw new InvalidOperationException();
  }

  public void Unload(IDisposable InContent) {
    if (IsDisposed) {
      throw new ObjectDisposedException(nameof(ContentManager));
    }
    if (InContent == null) {
      throw new ArgumentNullException(nameof(InContent));
    }
    // Content that is not in the list is still disposed; Remove just returns false.
    _ContentList.Remove(InContent);
    InContent.Dispose();
  }

  protected override void Dispose(bool InDisposing) {
    if (InDisposing) {
      foreach (var CoreDisposable in _ContentList) {
        CoreDisposable.Dispose();
      }
      _ContentList.Clear();
    }
  }

  private void RegisterAssembly(Assembly InAssembly) {
    var TypeArray = InAssembly.GetTypes();
    foreach (var Type in TypeArray) {
      RegisterType(Type);
    }
  }

  private void RegisterType(Type InContentLoaderType) {
    // Skips types that are not concrete classes deriving from ContentLoader, and skips loader
    // types already created for another device from the same assembly.
    if (!ContentLoaderType.IsAssignableFrom(InContentLoaderType) || !InContentLoaderType.IsClass || InContentLoaderType.IsAbstract) {
      return;
    }
    if (_ContentLoaders.TryGetValue(InContentLoaderType, out _)) {
      return;
    }
    // Each loader is constructed with this manager as its only argument.
    var ContentLoader = ObjectManager.CreateInstance(InContentLoaderType, new object[] { this }) as ContentLoader;
    _ContentLoaders.Add(InContentLoaderType, ContentLoader);
  }

  private static readonly Type ContentLoaderType = typeof(ContentLoader);
}
