/*
 * Base types for content loaders: ContentManager asks each loader CanLoad for the requested type
 * and hands the stream to the one that accepts it. The generic subclass narrows the options
 * argument to its own options type.
 */
using System;
using System.IO;

namespace dalbeVia.Core;

public abstract class ContentLoader {
  protected ContentManager Manager;
  protected Type LoadType;

  protected ContentLoader(ContentManager InManager) {
    Manager = InManager;
  }

  public abstract IDisposable Load(Stream InData, ContentOptions InOptions);

  public virtual bool CanLoad(Type InType) {
    // Matches only the exact type held in LoadType; a subclass that never sets LoadType matches no
    // type.
    return LoadType == InType;
  }
}

public abstract class ContentLoader<T> : ContentLoader where T : ContentOptions {
  protected ContentLoader(ContentManager InManager)
    : base(InManager) {
  }

  public abstract IDisposable Load(Stream InData, T InOptions);

  public override IDisposable Load(Stream InData, ContentOptions InOptions) {
    // A null or differently typed options object arrives in the typed Load as null because of the
    // as cast.
    return Load(InData, InOptions as T);
  }
}
