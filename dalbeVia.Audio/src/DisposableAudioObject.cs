/*
 * Adds one-time disposal to audio wrappers. IsDisposed is set only after Dispose(true) finishes,
 * so subclass cleanup, such as stopping channels, runs while guards still pass.
 */
using System;

namespace dalbeVia.Audio;

public abstract class DisposableAudioObject : AudioObject, IDisposable
{
    public bool IsDisposed { get; private set; }

    protected abstract void Dispose(bool InDisposing);

    public void Dispose()
    {
        if (IsDisposed)
            return;

        Dispose(true);
        GC.SuppressFinalize(this);
        IsDisposed = true;
    }

    protected DisposableAudioObject(AudioManager InManager, uint InHandle)
        : base(InManager, InHandle)
    {
    }
}
