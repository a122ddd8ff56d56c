/*
 * A loaded BASS sample that hands out channel wrappers, each scaled by the music or sound volume
 * category according to IsMusic.
 */
using System;
using BASS = dalbeVia.Audio.Platform.BASS;

namespace dalbeVia.Audio;

public sealed class Sound : DisposableAudioObject
{
    public uint MaxChannels { get; }
    public bool IsMusic { get; }

    public Sound(AudioManager InManager, uint InHandle, uint InMax, bool InIsMusic = false)
        : base(InManager, InHandle)
    {
        MaxChannels = InMax;
        IsMusic = InIsMusic;
    }

    /// <summary>
    /// A zero handle from BASS yields null; each call returns a new wrapper with volume 0 and the
    /// paused flag set.
    /// </summary>
    public Channel? GetChannel(bool InOnlyNew)
    {
        if (IsDisposed)
            throw new ObjectDisposedException(GetType().Name);

        var h = BASS.BASS.SampleGetChannel(Handle, InOnlyNew);
        if (h == 0)
            return null;

        return new Channel(Manager, this, h, IsMusic);
    }

    public Channel[]? GetChannels()
    {
        if (IsDisposed)
            throw new ObjectDisposedException(GetType().Name);

        // The buffer is sized to MaxChannels, the count the sample was loaded with.
        var h = new uint[MaxChannels];
        var i = BASS.BASS.SampleGetChannels(Handle, h);
        // The count is tested as signed, so zero, and any value whose signed form is negative,
        // both give null.
        if ((int)i <= 0)
            return null;

        var chans = new Channel[i];
        // Fresh wrappers at volume 1 are built on every call, so state set on earlier wrappers
        // does not carry over.
        for (var j = 0; j < chans.Length; j++)
            chans[j] = new Channel(Manager, this, h[j], 1.0f, IsMusic);

        return chans;
    }

    protected override void Dispose(bool InDisposing)
    {
        if (InDisposing)
        {
            if (IsMusic)
                Manager.TryRemoveSoundMusic_Internal(this);
            else
                Manager.TryRemoveSound_Internal(this);
        }

        BASS.BASS.SampleFree(Handle);
    }
}
