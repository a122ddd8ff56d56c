using System.Linq;
namespace dalbeVia.Audio
{
    public enum EChannelAttribute : int
    {
        /// <summary>
        /// The numbers are passed straight to the native attribute calls and must not be
        /// renumbered.
        /// </summary>
        Freq = 1, // sample rate (0 = original rate)
        Vol = 2, // volume (0 (silent) to 1 (full)), can be above 1
        Pan = 3, // panning/balance ( - 1 (left) to +1 (right))
        EAXMix = 4, // EAX wet/dry mix (0 (full dry) to 1 (full wet), -1 = automatic)
        NoBuffer = 5, // no pre-buffering (streams)
        VBR = 6, // flag the stream as VBR: seeking and length functions will use an (hopefully) accurate bitrate (streams)
        CPU = 7, // CPU usage (read-only)
        SRC = 8, // sample rate conversion quality 0=linear interpolation, 2=8 point sinc interpolation. 
        NetResume = 9, // the point (in seconds) to resume connecting/buffering from (streams)
        ScanInfo = 10, // scanned info (streams)

        Music_Amplify = 0x100, // amplification level (0 (silent) to 100 (max))
        Music_PanSep = 0x101, // panning separation level (0 (min) to 100 (max))
        Music_PScaler = 0x102, // position scaler
        Music_BPM = 0x103, // BPM (except MO3)
        Music_Speed = 0x104, // speed (except MO3)
        Music_Vol_Global = 0x105,
        Music_Active = 0x106, // number of active mixer channels
        /// <summary>
        /// Per-channel volume is addressed by adding the channel index to this base, e.g. channel 3
        /// is 0x203.
        /// </summary>
        Music_Vol_Chan = 0x200, // + tag = channel
        Music_Vol_Inst = 0x300  // + tag = instrument
    }


    /// <summary>
    /// Values start at 0 and are passed unchanged as the native mode argument.
    /// </summary>
    public enum EChannelPosMode : int
    {
        /// <summary> byte position</summary>
        BASS_POS_BYTE,
        /// <summary> order.row position, MAKELONG(order,row)</summary>
        BASS_POS_MUSIC_ORDER,
    }

    /// <summary>
    /// The order sets the numbers 0 to 3 returned by the native side; reordering breaks the
    /// mapping.
    /// </summary>
    public enum EChannelStatus : int
    {
        Stopped,
        Playing,
        Stalled,
        Paused
    }
}
