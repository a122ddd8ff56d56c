/*
 * Bit flags for device setup, combined with bitwise OR and passed as the InFlags argument of
 * BASS_Init_Delegate.
 */
using System;
namespace dalbeVia.Audio
{
    [Flags]
    public enum EInitFlags : int
    {
        Device_Default = 0,
        Device_8Bits = 1,
        Device_Mono = 2,
        Device_3D = 4,
        Device_Latency = 256,
        Device_CPSpeakers = 1024,
        Device_Speakers = 2048,
        Device_NoSpeaker = 4096,
        Device_DMix = 8192,
        Device_Freq = 16384,
        StereoPan = 32768
    }
}
