/*
 * A loaded BASS music whose single Channel shares its handle, starts at volume 1 and falls in the
 * music volume category.
 */
using BASS = dalbeVia.Audio.Platform.BASS;

namespace dalbeVia.Audio;

public sealed class Music : DisposableAudioObject
{
    public Channel Channel { get; }

    public Music(AudioManager InManager, uint InHandle) : base(InManager, InHandle)
    {
        Channel = new Channel(Manager, this, Handle, 1.0f, true);
    }

    /// <summary>
    /// Removing it from the manager also stops its channel; MusicFree runs in either case.
    /// </summary>
    protected override void Dispose(bool InDisposing)
    {
        if (InDisposing)
            Manager.TryRemoveMusic_Internal(this);

        BASS.BASS.MusicFree(Handle);
    }
}
