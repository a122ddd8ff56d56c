namespace dalbeVia.Audio
{
    /// <summary>
    /// Values mirror the native error numbers and are not contiguous; a native code missing from
    /// this list still converts, just without a named member.
    /// </summary>
    internal enum EBASSErrorCode : int
    {
        /// <summary> all is OK </summary>
        OK = 0,
        /// <summary> memory error </summary>
        Mem = 1,
        /// <summary> can't open the file </summary>
        FileOpen = 2,
        /// <summary> can't find a free/valid driver </summary>
        Driver = 3,
        /// <summary> the sample buffer was lost </summary>
        BufLost = 4,
        /// <summary> invalid handle </summary>
        Handle = 5,
        /// <summary> unsupported sample format </summary>
        Format = 6,
        /// <summary> invalid position </summary>
        Position = 7,
        /// <summary> BASS_Init has not been successfully called </summary>
        Init = 8,
        /// <summary> BASS_Start has not been successfully called </summary>
        Start = 9,
        /// <summary> SSL/HTTPS support isn't available </summary>
        SSL = 10,
        /// <summary> device is already initialized </summary>
        Already = 14,
        /// <summary> can't get a free channel </summary>
        NoChane = 18,
        /// <summary> an illegal type was specified </summary>
        IllType = 19,
        /// <summary> illegal parameter </summary>
        IllParam = 20,
        /// <summary> 3D functionality is disabled </summary>
        No3D = 21,
        /// <summary> EAX parameters not available </summary>
        NoEAX = 22,
        /// <summary> illegal device number </summary>
        Device = 23,
        /// <summary> not playing </summary>
        NoPlay = 24,
        /// <summary> illegal sample rate </summary>
        Freq = 25,
        /// <summary> the stream is not a file stream </summary>
        NotFile = 27,
        /// <summary> no hardware voices available </summary>
        NoHW = 29,
        /// <summary> the file has no sound </summary>
        Empty = 31,
        /// <summary> no internet connection could be established </summary>
        NoNet = 32,
        /// <summary> couldn't create the file </summary>
        Create = 33,
        /// <summary> effects are not available </summary>
        NoFX = 34,
        /// <summary> requested data is not available </summary>
        NotAvail = 37,
        /// <summary> the channel is a "decoding channel" </summary>
        Decode = 38,
        /// <summary> a sufficient DirectX version is not installed </summary>
        DX = 39,
        /// <summary> connection timed out </summary>
        Timeout = 40,
        /// <summary> unsupported file format </summary>
        FileForm = 41,
        /// <summary> unavailable speaker </summary>
        Speaker = 42,
        /// <summary> invalid Version </summary>
        Version = 43,
        /// <summary> codec is not available/supported </summary>
        Codec = 44,
        /// <summary> the channel/file has ended </summary>
        Ended = 45,
        /// <summary> the device is busy </summary>
        Busy = 46,
        /// <summary> Unknown Error </summary>
        Unknown = -1
    }
}
