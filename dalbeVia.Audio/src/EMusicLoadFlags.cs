using System;
namespace dalbeVia.Audio
{
    /// <summary>
    /// Combinable bits, except in the speaker range, which holds a multi-bit field.
    /// </summary>
    [Flags]
    public enum EMusicLoadFlags : uint
    {
        Default = 0,
        Sample_8Bits = 1,
        Sample_Mono = 2,
        Sample_Loop = 4,
        Sample_3D = 8,
        Sample_Software = 16, // BASS_SAMPLE_SOFTWARE,
        Sample_FX = 128, // BASS_SAMPLE_FX,

        Sample_Float = 0x100,  // 32-bit floating-point

        Music_Ramp = 0x200,  // normal ramping
        Music_Ramps = 0x400,  // sensitive ramping
        Music_Surround = 0x800,  // surround sound
        Music_Surround2 = 0x1000,  // surround sound (mode 2)

        Music_FT2MOD = 0x2000, // play .MOD as FastTracker 2 does
        Music_PT1MOD = 0x4000, // play .MOD as ProTracker 1 does

        Music_PosReset = 0x8000, // stop all notes when moving position
        Music_NoInter = 0x10000, // disable mixer's channel interpolation (for a "raw" sound) 
        Music_PreScan = 0x20000, // calculate playback length
        Music_AutoFree = 0x40000, // automatically free the music when it stops
        Music_StopBack = 0x80000, // stop the music on a backwards jump effect
        Music_NoSample = 0x100000, // don't load the samples
        Music_Decode = 0x200000, // decode instead of playing the music
        Music_PosResetEx = 0x400000, // stop all notes and reset bpm/etc when moving position
        Music_SincInter = 0x800000, // use sinc interpolation (higher quality)

        Speaker_Front = 0x1000000, // front speakers
        Speaker_Rear = 0x2000000, // rear/side speakers
        /// <summary>
        /// This is Front and Rear together in value, so testing it with HasFlag also matches those
        /// two; compare the whole speaker field instead.
        /// </summary>
        Speaker_CENLFE = 0x3000000, // center & LFE speakers (5.1)
        Speaker_Rear2 = 0x4000000, // rear center speakers (7.1)

        /// <summary>
        /// Adding 0x10000000 or 0x20000000 to a speaker pair selects its left or right channel
        /// alone, e.g. 0x11000000 is front left.
        /// </summary>
        Speaker_FontLeft = 0x10000000 + Speaker_Front, // front left speaker
        Speaker_FrontRight = 0x20000000 + Speaker_Front, // front right speaker
        Speaker_RearLeft = 0x10000000 + Speaker_Rear, // rear left speaker
        Speaker_RearRight = 0x20000000 + Speaker_Rear, // rear right speaker
        Speaker_Center = 0x10000000 + Speaker_CENLFE, // center speaker
        Speaker_LFE = 0x20000000 + Speaker_CENLFE, // LFE speaker
        Speaker_Rear2Left = 0x10000000 + Speaker_Rear2, // rear center left speaker
        Speaker_Rear2Right = 0x20000000 + Speaker_Rear2, // rear center right speaker

        /// <summary>
        /// Tells the native side the file name is UTF-16, but the file-name loader always passes an
        /// ANSI string.
        /// </summary>
        Unicode = 0x80000000
    }
}
