/*
 * Wraps one BASS channel handle belonging to a Music or Sound, and checks the owner's disposal
 * before each operation. It caches position, orientation, velocity and its own volume. The volume
 * sent to BASS is master × category × own volume, with the category chosen by the music flag. 3D
 * settings take effect only after Play3D turns 3D mode on, and only if the manager was initialized
 * with Device_3D.
 */
using System;
using System.Numerics;
using BASS = dalbeVia.Audio.Platform.BASS;

namespace dalbeVia.Audio;

/// <summary>
/// Manager is not compared in equality, only Handle.
/// </summary>
public sealed class Channel : AudioObject
{
    /// <summary>
    /// A channel has no disposal of its own, so every guard checks the owner's state instead.
    /// </summary>
    private readonly DisposableAudioObject _Owner;
    private readonly bool _IsMusic;

    private Vector3 _Position;
    private Vector3 _Orientation;
    private Vector3 _Velocity;

    /// <summary>
    /// The first constructor leaves this at 0. It reaches BASS only through Volume or
    /// UpdateVolume_Internal, so a plain Play keeps whatever volume BASS already has.
    /// </summary>
    private float _Volume;
    private bool _IsPaused;
    private bool _Is3D;

    /// <summary>
    /// While 3D is off, SetPosOrientVel returns before storing anything, so an assigned value is
    /// dropped and the getter keeps the old one.
    /// </summary>
    public Vector3 Position
    {
        get => _Position;
        set
        {
            if (_Position == value)
                return;

            SetPosOrientVel(value, _Orientation, _Velocity);
        }
    }

    public Vector3 Orientation
    {
        get => _Orientation;
        set
        {
            if (_Orientation == value)
                return;

            SetPosOrientVel(_Position, value, _Velocity);
        }
    }

    public Vector3 Velocity
    {
        get => _Velocity;
        set
        {
            if (_Velocity == value)
                return;

            SetPosOrientVel(_Position, _Orientation, value);
        }
    }

    /// <summary>
    /// BASS positions are byte offsets, so both directions convert through seconds for this handle.
    /// </summary>
    public double PlaybackPosition
    {
        get
        {
            var pos = BASS.BASS.ChannelGetPosition(Handle, EChannelPosMode.BASS_POS_BYTE);
            return BASS.BASS.ChannelBytes2Seconds(Handle, pos);
        }
        set
        {
            var pos = BASS.BASS.ChannelSeconds2Bytes(Handle, value);
            BASS.BASS.ChannelSetPosition(Handle, pos, EChannelPosMode.BASS_POS_BYTE);
        }
    }

    public double PlaybackLength
    {
        get
        {
            var pos = BASS.BASS.ChannelGetLength(Handle, EChannelPosMode.BASS_POS_BYTE);
            return BASS.BASS.ChannelBytes2Seconds(Handle, pos);
        }
    }

    /// <summary>
    /// There is no equality check, so every assignment pushes a value to BASS.
    /// </summary>
    public float Volume
    {
        get => _Volume;
        set
        {
            _Volume = value;
            UpdateVolume_Internal();
        }
    }

    /// <summary>
    /// Queried from BASS on each read, so it reflects a channel that ended by itself, unlike
    /// _IsPaused.
    /// </summary>
    public EChannelStatus Status => BASS.BASS.ChannelIsActive(Handle);
    public bool Is3D => _Is3D;

    public Channel(AudioManager InManager, DisposableAudioObject InOwner, uint InHandle, bool InIsMusic)
        : base(InManager, InHandle)
    {
        _Owner = InOwner;
        _IsMusic = InIsMusic;

        // Starting paused makes Pause a no-op until Play has run.
        _IsPaused = true;
    }

    public Channel(AudioManager InManager, DisposableAudioObject InOwner, uint InHandle, float InVolume, bool InIsMusic)
        : this(InManager, InOwner, InHandle, InIsMusic)
    {
        _Volume = InVolume;
    }

    /// <summary>
    /// Checks disposal before the 3D flag, so a disposed owner throws even for a 2D channel.
    /// </summary>
    public void SetPosOrientVel(Vector3 InPos, Vector3 InOrient, Vector3 InVel)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        if (!_Is3D)
            return;

        _Position = InPos;
        _Orientation = InOrient;
        _Velocity = InVel;

        BASS.BASS.ChannelSet3DPosition(Handle, _Position, _Orientation, _Velocity);
    }

    public void Play()
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        Play(false);
    }

    public void Play(bool InRestart)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        BASS.BASS.ChannelPlay(Handle, InRestart);
        _IsPaused = false;
    }

    public void Play(float InVolume, bool InRestart)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        Volume = InVolume;
        Play(InRestart);
    }

    /// <summary>
    /// Set3D runs first so that position and 3D mode are set before playback starts; without
    /// Device_3D it changes nothing and playback proceeds as before.
    /// </summary>
    public void Play3D(Vector3 InPosition, float InVolume, bool InRestart)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        Set3D(InPosition, true);
        Play(InVolume, InRestart);
    }

    public void Play2D(float InVolume, bool InRestart)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        // Switches 3D mode off; Vector3.Zero is unused on this path because Set3D returns before
        // storing a position.
        Set3D(Vector3.Zero, false);
        Play(InVolume, InRestart);
    }

    /// <summary>
    /// The check uses the local flag, so after a channel ends on its own the flag still reads
    /// unpaused and BASS is asked to pause.
    /// </summary>
    public void Pause()
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);
        if (_IsPaused)
            return;

        BASS.BASS.ChannelPause(Handle);
        _IsPaused = true;
    }

    public void Stop()
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        BASS.BASS.ChannelStop(Handle);
        // Marking as paused after a stop makes a later Pause skip the BASS call.
        _IsPaused = true;
    }

    internal void UpdateVolume_Internal()
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);

        // Example: master 0.5, sound 0.8 and own volume 0.5 give 0.5 × 0.8 × 0.5 = 0.2.
        var volume = Manager.MasterVolume * (_IsMusic ? Manager.MusicVolume : Manager.SoundVolume) * _Volume;

        BASS.BASS.ChannelSetAttribute(Handle, EChannelAttribute.Vol, volume);
    }

    private void Set3D(Vector3 InPosition, bool InIs3D)
    {
        if (_Owner.IsDisposed)
            throw new ObjectDisposedException(_Owner.GetType().Name);
        // Without Device_3D, _Is3D stays false, so the position, orientation and velocity setters
        // have no effect.
        if (!Manager.InitFlags.HasFlag(EInitFlags.Device_3D))
            return;

        _Is3D = InIs3D;

        if (!_Is3D)
        {
            BASS.BASS.ChannelSet3DAttributes(Handle, EChannel3DMode.Off, 0.0f, 0.0f, -1, -1, -1.0f);
            BASS.BASS.Apply3D();

            return;
        }

        // Orientation and velocity keep their cached values; only the position comes from the
        // caller.
        BASS.BASS.ChannelSet3DAttributes(Handle, EChannel3DMode.Normal, 0.0f, 0.0f, -1, -1, -1.0f);
        // The new position is stored in _Position and sent to BASS.
        _Position = InPosition;
        BASS.BASS.ChannelSet3DPosition(Handle, _Position, _Orientation, _Velocity);
        BASS.BASS.Apply3D();
    }
}
