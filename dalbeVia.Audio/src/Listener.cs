/*
 * Holds the listener's 3D pose in the BASS world. Every setter call pushes all four vectors
 * together and commits them at once with Apply3D, so assigning several properties issues one
 * commit each.
 */
using System.Numerics;
using BASS = dalbeVia.Audio.Platform.BASS;

namespace dalbeVia.Audio;

public sealed class Listener
{
    public Vector3 Position
    {
        get => _Position;
        set
        {
            if (_Position == value)
                return;

            Set(value, _Velocity, _Front, _Top);
        }
    }

    public Vector3 Velocity
    {
        get => _Velocity;
        set
        {
            if (_Velocity == value)
                return;

            Set(_Position, value, _Front, _Top);
        }
    }

    public Vector3 Front
    {
        get => _Front;
        set
        {
            if (_Front == value)
                return;

            Set(_Position, _Velocity, value, _Top);
        }
    }

    public Vector3 Top
    {
        get => _Top;
        set
        {
            if (_Top == value)
                return;

            Set(_Position, _Velocity, _Front, value);
        }
    }

    private Vector3 _Position;
    private Vector3 _Velocity;
    private Vector3 _Front;
    private Vector3 _Top;

    /// <summary>
    /// Pushes and commits even when nothing changed; the property setters are the only path that
    /// skips equal values. All vectors start at zero.
    /// </summary>
    public void Set(Vector3 InPos, Vector3 InVel, Vector3 InFront, Vector3 InTop)
    {
        _Position = InPos;
        _Velocity = InVel;
        _Front = InFront;
        _Top = InTop;

        BASS.BASS.Set3DPosition(_Position, _Velocity, _Front, _Top);
        BASS.BASS.Apply3D();
    }
}
