/*
 * Loads the BASS native library, initializes the output device, and keeps track of every Music and
 * Sound it creates so that volume changes and disposal can reach them. The constructor copies the
 * platform's library from a resource to a file beside the application, loads and binds it, then
 * calls Init. The load methods wrap each new BASS handle and register it in one of three lists.
 * Volume setters re-apply the effective volume to channels through Channel.UpdateVolume_Internal.
 * Dispose disposes the tracked objects, whose own Dispose removes them from these lists, and then
 * frees BASS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Core;
using BASS = dalbeVia.Audio.Platform.BASS;

namespace dalbeVia.Audio;

public sealed class AudioManager : CoreDisposable
{
    public EInitFlags InitFlags { get; }
    public Listener Listener { get; }

    /// <summary>
    /// Goes straight to BASS as the global output volume and does not touch channel volumes, unlike
    /// the other three volume properties.
    /// </summary>
    public float DeviceVolume
    {
        get => _DeviceVolume;
        set
        {
            if (_DeviceVolume == value)
                return;

            _DeviceVolume = value;
            BASS.BASS.SetVolume(value);
        }
    }

    /// <summary>
    /// Master scales both categories, so a change re-applies volume to music and sound channels
    /// alike.
    /// </summary>
    public float MasterVolume
    {
        get => _MasterVolume;
        set
        {
            if (_MasterVolume == value)
                return;

            _MasterVolume = value;
            UpdateVolumes();
        }
    }

    /// <summary>
    /// Applies to Music channels and to sounds loaded with InIsMusic set, which is why both kinds
    /// are refreshed.
    /// </summary>
    public float MusicVolume
    {
        get => _MusicVolume;
        set
        {
            if (_MusicVolume == value)
                return;

            _MusicVolume = value;
            UpdateMusicVolumes();
        }
    }

    public float SoundVolume
    {
        get => _SoundVolume;
        set
        {
            if (_SoundVolume == value)
                return;

            _SoundVolume = value;
            UpdateSoundVolumes();
        }
    }

    /// <summary>
    /// Each list holds the live objects loaded here; an object leaves its list when its
    /// Dispose(true) calls the matching TryRemove*_Internal.
    /// </summary>
    private List<Music> _MusicObjects = null!;

    private List<Sound> _SoundObjects = null!;
    /// <summary>
    /// Sounds loaded with InIsMusic true are kept apart so that MusicVolume, not SoundVolume,
    /// reaches their channels.
    /// </summary>
    private List<Sound> _SoundMusicObjects = null!;

    private float _DeviceVolume;
    private float _MasterVolume;
    private float _MusicVolume;
    private float _SoundVolume;

    /// <summary>
    /// Each failed step logs and returns without throwing, so the instance exists even when BASS
    /// was never loaded or initialized.
    /// </summary>
    public AudioManager(nint InWindow, int InDevice, uint InFrequency, EInitFlags InInitFlags)
    {
        InitFlags = InInitFlags;
        Listener = new Listener();

        _MusicObjects = new List<Music>();
        _SoundObjects = new List<Sound>();
        _SoundMusicObjects = new List<Sound>();

        // Starting at 1 leaves a channel's own volume unscaled: 1 × 1 × 0.5 gives 0.5.
        _MasterVolume = _MusicVolume = _SoundVolume = 1.0f;

        if (LibraryManager.Default == null)
        {
            Log.Default.WriteLine("Creating LibraryManager failed! (OS: " + Environment.OSVersion.Platform + " not supported!)", ELogType.Error);

            return;
        }

        Log.Default.WriteLine("Loading BASS Library...");
        var libName = GetLibraryName();

        var libHandle = nint.Zero;
        if (!string.IsNullOrEmpty(libName))
        {
            // The resource bytes are written to a real file because LoadModule takes a path, not a
            // stream.
            using (var stream = Resources.Get(libName))
            {
                libName = $"{AppDomain.CurrentDomain.BaseDirectory}{Path.DirectorySeparatorChar}{libName}";
                using (var fileStream = File.Create(libName))
                    stream.CopyTo(fileStream);

                libHandle = LibraryManager.Default.LoadModule(libName);

                // Once the module is loaded the file is deleted; if the file is locked or access
                // is denied, the exception is swallowed and the file stays.
                try
                {
                    File.Delete(libName);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        // Also reached when GetLibraryName returned null, since libHandle is then never set.
        if (libHandle == nint.Zero)
        {
            Log.Default.WriteLine("Loading BASS Library failed!", ELogType.Error);

            return;
        }

        Log.Default.WriteLine("Loading BASS Methods...");
        // Binds the BASS entry points; every BASS call after this one, starting with GetVersion,
        // depends on it.
        LibraryManager.Default.Load<BASS.BASS.Methods>(libHandle);

        Log.Default.WriteLine("BASS Version: " + BASS.BASS.GetVersion());

        Log.Default.WriteLine("Initializing BASS...");
        // A failed Init is only a warning, so construction still completes.
        if (!BASS.BASS.Init(InDevice, InFrequency, InInitFlags, InWindow, nint.Zero))
            Log.Default.WriteLine("Initializing BASS failed!", ELogType.Warning);
    }

    /// <summary>
    /// A zero handle means failure; the error code is logged, and it prints empty if
    /// BASS_ErrorGetCode was never bound.
    /// </summary>
    public Music? LoadMusic(string InFileName, EMusicLoadFlags InFlags)
    {
        var h = BASS.BASS.MusicLoad(InFileName, 0, 0, InFlags, 0);
        if (h == 0)
        {
            Log.Default.WriteLine("Loading music " + InFileName + " failed! (" + BASS.BASS.Methods.BASS_ErrorGetCode?.Invoke() + ")", ELogType.Warning);
            return null;
        }

        var result = new Music(this, h);
        _MusicObjects.Add(result);

        return result;
    }

    public Music? LoadMusic(Stream InStream, EMusicLoadFlags InFlags)
    {
        // Only the bytes from the current Position onward are passed: Length 1000 with Position
        // 200 gives 800.
        var len = (uint)(InStream.Length - InStream.Position);
        var pinnedData = InStream.ReadToHandle();
        var handle = BASS.BASS.MusicLoad(pinnedData.AddrOfPinnedObject(), 0, len, InFlags, 0);
        // The pinned handle is released as soon as MusicLoad returns; unlike the file overload,
        // failure here is not logged.
        pinnedData.Free();

        if (handle == 0)
            return null;

        var result = new Music(this, handle);
        _MusicObjects.Add(result);

        return result;
    }

    /// <summary>
    /// InMaxChannels goes to BASS and later sizes the array in Sound.GetChannels; InIsMusic picks
    /// both the list and the volume category.
    /// </summary>
    public Sound? LoadSound(string InFileName, uint InMaxChannels, ESampleLoadFlags InFlags, bool InIsMusic = false)
    {
        var h = BASS.BASS.SampleLoad(InFileName, 0, 0, InMaxChannels, InFlags);
        if (h == 0)
        {
            Log.Default.WriteLine("Loading sound " + InFileName + " failed! (" + BASS.BASS.Methods.BASS_ErrorGetCode?.Invoke() + ")", ELogType.Warning);
            return null;
        }

        var result = new Sound(this, h, InMaxChannels, InIsMusic);
        if (InIsMusic)
            _SoundMusicObjects.Add(result);
        else
            _SoundObjects.Add(result);

        return result;
    }

    public Sound? LoadSound(Stream InStream, uint InMaxChannels, ESampleLoadFlags InFlags, bool InIsMusic = false)
    {
        var len = (uint)(InStream.Length - InStream.Position);
        var pinnedData = InStream.ReadToHandle();
        var handle = BASS.BASS.SampleLoad(pinnedData.AddrOfPinnedObject(), 0, len, InMaxChannels, InFlags);
        pinnedData.Free();

        if (handle == 0)
            return null;

        var result = new Sound(this, handle, InMaxChannels, InIsMusic);
        if (InIsMusic)
            _SoundMusicObjects.Add(result);
        else
            _SoundObjects.Add(result);

        return result;
    }

    public void Set3DFactors(float InDist, float InRoll, float InDopp)
    {
        BASS.BASS.Set3DFactors(InDist, InRoll, InDopp);
    }

    /// <summary>
    /// Commits pending 3D changes; Listener.Set and Channel.Set3D already call it themselves.
    /// </summary>
    public void Apply3D()
    {
        BASS.BASS.Apply3D();
    }

    /// <summary>
    /// Does nothing for an object that is not tracked, so a repeated call is harmless. It is
    /// reached from Music.Dispose before IsDisposed turns true, so Channel.Stop's disposed check
    /// passes.
    /// </summary>
    internal void TryRemoveMusic_Internal(Music InMusic)
    {
        var i = _MusicObjects.IndexOf(InMusic);
        if (i == -1)
            return;

        _MusicObjects[i].Channel.Stop();
        _MusicObjects.RemoveAt(i);
    }

    /// <summary>
    /// Stops every channel BASS reports for the sample before dropping it; Sound.Dispose calls it
    /// while IsDisposed is still false, so GetChannels does not throw.
    /// </summary>
    internal void TryRemoveSound_Internal(Sound InSound)
    {
        var i = _SoundObjects.IndexOf(InSound);
        if (i == -1)
            return;

        var chans = _SoundObjects[i].GetChannels();
        if (chans != null)
            foreach (var c in chans)
                c.Stop();

        _SoundObjects.RemoveAt(i);
    }

    internal void TryRemoveSoundMusic_Internal(Sound InSound)
    {
        var i = _SoundMusicObjects.IndexOf(InSound);
        if (i == -1)
            return;

        var chans = _SoundMusicObjects[i].GetChannels();
        if (chans != null)
            foreach (var c in chans)
                c.Stop();

        _SoundMusicObjects.RemoveAt(i);
    }

    /// <summary>
    /// The loops end only because each object's Dispose(true) removes it from its list; BASS.Free
    /// runs whether or not InDisposing is set.
    /// </summary>
    protected override void Dispose(bool InDisposing)
    {
        if (InDisposing)
        {
            while (_MusicObjects.Count > 0)
                _MusicObjects[0].Dispose();

            while (_SoundObjects.Count > 0)
                _SoundObjects[0].Dispose();

            while (_SoundMusicObjects.Count > 0)
                _SoundMusicObjects[0].Dispose();
        }

        BASS.BASS.Free();
    }

    /// <summary>
    /// A 4-byte pointer means a 32-bit process; any platform other than Win32NT or Unix returns
    /// null.
    /// </summary>
    private string? GetLibraryName()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            return IntPtr.Size == 4
                ? BASS.BASS.WINDOWS_X86
                : BASS.BASS.WINDOWS_X64;

        if (Environment.OSVersion.Platform == PlatformID.Unix)
            return IntPtr.Size == 4
                ? BASS.BASS.UNIX_X86
                : BASS.BASS.UNIX_X64;

        return null;
    }

    private void UpdateVolumes()
    {
        UpdateMusicVolumes();
        UpdateSoundVolumes();
    }

    /// <summary>
    /// Music channels are refreshed whatever their status, sample channels only while playing.
    /// GetChannels builds fresh wrappers with volume 1, so master 0.5 and music 0.8 send 0.4.
    /// </summary>
    private void UpdateMusicVolumes()
    {
        foreach (var m in _MusicObjects)
            m.Channel.UpdateVolume_Internal();

        foreach (var s in _SoundMusicObjects)
        {
            var chans = s.GetChannels();
            if (chans == null)
                continue;

            foreach (var c in chans)
            {
                if (c.Status != EChannelStatus.Playing)
                    continue;

                c.UpdateVolume_Internal();
            }
        }
    }

    /// <summary>
    /// Same pass as the music refresh over ordinary sounds, scaled by SoundVolume instead.
    /// </summary>
    private void UpdateSoundVolumes()
    {
        foreach (var s in _SoundObjects)
        {
            var chans = s.GetChannels();
            if (chans == null)
                continue;

            foreach (var c in chans)
            {
                if (c.Status != EChannelStatus.Playing)
                    continue;

                c.UpdateVolume_Internal();
            }
        }
    }
}
