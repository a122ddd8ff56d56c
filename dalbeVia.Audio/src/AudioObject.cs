/*
 * Base for handle-backed audio wrappers; equality and hashing use only Handle, so two wrappers
 * over one BASS handle count as equal, which lets the manager's IndexOf find them.
 */
using System;

namespace dalbeVia.Audio;

public abstract class AudioObject : IEquatable<AudioObject>
{
    public AudioManager Manager { get; }
    public uint Handle { get; }

    public override int GetHashCode()
    {
        return Handle.GetHashCode();
    }

    public override bool Equals(object? InObject)
    {
        return Equals(InObject as AudioObject);
    }

    public bool Equals(AudioObject? InObject)
    {
        if (InObject == null)
            return false;

        return Handle == InObject.Handle;
    }

    protected AudioObject(AudioManager InManager, uint InHandle)
    {
        Manager = InManager;
        Handle = InHandle;
    }
}
