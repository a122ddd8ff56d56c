using System;
namespace dalbeVia.Audio
{
    /// <summary>
    /// Combinable bits, apart from the override field in the 0x30000 range.
    /// </summary>
    [Flags]
    public enum ESampleLoadFlags : uint
    {
        /// <summary>
        /// Default is implicitly 0, meaning no options.
        /// </summary>
        Default,
        Sample_Mono = 2,
        Sample_Loop = 4,
        Sample_3D = 8, // force 3D functionality
        Sample_Software = 16, // BASS_SAMPLE_SOFTWARE,
        Sample_MuteMax =   32, // mute at max distance (3D only)
        Sample_VAM =   64, // DX7 voice allocation & management
        Sample_Float = 0x100, // 32-bit floating-point
        Force16Bit = 0x200,
        Sample_Over_Vol = 0x10000, // override lowest volume
        Sample_Over_Pos = 0x20000, // override longest playing
        /// <summary>
        /// This is Over_Vol and Over_Pos together in value, so the override field has to be
        /// compared as a whole, not tested bit by bit.
        /// </summary>
        Sample_Over_Dist = 0x30000, // override furthest from listener (3D only)
        Stream = 0x40000,

        Unicode = 0x80000000
    }
}
