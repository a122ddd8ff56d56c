/*
 * Declares the call signatures of a native audio library as delegate types, and gives each one a
 * static, nullable field inside the abstract Methods class. The enclosing static partial class
 * also names the library file for each platform. Each field stays null until some code assigns it,
 * so callers must check it before invoking. Native handles travel as uint, and enums from this
 * namespace carry the native integer modes and flags.
 */
using System;
using System.Numerics;
using dalbeVia.Core;
namespace dalbeVia.Audio.Platform.BASS
{
    internal static partial class BASS
    {
        /// <summary> X86 Windows library. </summary>
        public const string WINDOWS_X86 = "BASS_x86.dll";
        /// <summary> X64 Windows library. </summary>
        public const string WINDOWS_X64 = "BASS_x64.dll";
        /// <summary> X86 Unix library. </summary>
        public const string UNIX_X86 = "BASS_x86.so";
        /// <summary> X64 Unix library. </summary>
        public const string UNIX_X64 = "BASS_x64.so";
        /// <summary>
        /// Abstract with only a protected constructor, so it cannot be instantiated directly; all
        /// of its fields are static and shared across the process.
        /// </summary>
        public abstract class Methods : LibraryMethodCollection
        {
            /// <summary>
            /// Each field holds a delegate of the matching type declared below; invoking a field
            /// that was never assigned throws NullReferenceException.
            /// </summary>
            internal static BASS_ErrorGetCode_Delegate? BASS_ErrorGetCode;
            internal static BASS_GetVersion_Delegate? BASS_GetVersion;
            internal static BASS_Init_Delegate? BASS_Init;
            internal static BASS_Free_Delegate? BASS_Free;
            internal static BASS_SetVolume_Delegate? BASS_SetVolume;
            internal static BASS_Apply3D_Delegate? BASS_Apply3D;
            internal static BASS_SetEAXParameters_Delegate? BASS_SetEAXParameters;
            internal static BASS_Set3DFactors_Delegate? BASS_Set3DFactors;
            internal static BASS_Set3DPosition_Delegate? BASS_Set3DPosition;
            internal static BASS_ChannelIsActive_Delegate? BASS_ChannelIsActive;
            internal static BASS_ChannelBytes2Seconds_Delegate? BASS_ChannelBytes2Seconds;
            internal static BASS_ChannelSeconds2Bytes_Delegate? BASS_ChannelSeconds2Bytes;
            internal static BASS_ChannelGetLength_Delegate? BASS_ChannelGetLength;
            internal static BASS_ChannelGetPosition_Delegate? BASS_ChannelGetPosition;
            internal static BASS_ChannelGetAttribute_Delegate? BASS_ChannelGetAttribute;
            internal static BASS_ChannelSetPosition_Delegate? BASS_ChannelSetPosition;
            internal static BASS_ChannelSetAttribute_Delegate? BASS_ChannelSetAttribute;
            internal static BASS_ChannelSet3DAttributes_Delegate? BASS_ChannelSet3DAttributes;
            internal static BASS_ChannelSet3DPosition_Delegate? BASS_ChannelSet3DPosition;
            internal static BASS_ChannelPlay_Delegate? BASS_ChannelPlay;
            internal static BASS_ChannelPause_Delegate? BASS_ChannelPause;
            internal static BASS_ChannelStop_Delegate? BASS_ChannelStop;
            internal static BASS_SampleGetChannel_Delegate? BASS_SampleGetChannel;
            internal static BASS_SampleGetChannels_Delegate? BASS_SampleGetChannels;
            internal static BASS_SampleLoad_Delegate? BASS_SampleLoad;
            internal static BASS_SampleFree_Delegate? BASS_SampleFree;
            internal static BASS_MusicLoad_Delegate? BASS_MusicLoad;
            internal static BASS_MusicFree_Delegate? BASS_MusicFree;
            protected Methods() { }
            /// <summary>
            /// Typed as EBASSErrorCode; because the enum is int-based, codes without a named member
            /// still convert and simply show as numbers.
            /// </summary>
            internal delegate EBASSErrorCode BASS_ErrorGetCode_Delegate();
            internal delegate uint BASS_GetVersion_Delegate();
            internal delegate bool BASS_Init_Delegate(int InDevice, uint InFrequency, EInitFlags InFlags, IntPtr InWindow, IntPtr InId);
            internal delegate bool BASS_Free_Delegate();
            internal delegate bool BASS_SetVolume_Delegate(float InVolume);
            internal delegate void BASS_Apply3D_Delegate();
            internal delegate bool BASS_SetEAXParameters_Delegate(int InEnv, float InVolume, float InDecay, float InDamp);
            internal delegate bool BASS_Set3DFactors_Delegate(float InDist, float InRoll, float InDopp);
            /// <summary>
            /// The ref parameters pass the four Vector3 structs by address, so callers must supply
            /// variables, not properties or other non-assignable values.
            /// </summary>
            internal delegate bool BASS_Set3DPosition_Delegate(ref Vector3 InPosition, ref Vector3 InVelocity, ref Vector3 InFront, ref Vector3 InTop);
            /// <summary>
            /// The returned int maps onto EChannelStatus by its implicit numbering: 0 Stopped, 1
            /// Playing, 2 Stalled, 3 Paused.
            /// </summary>
            internal delegate EChannelStatus BASS_ChannelIsActive_Delegate(uint InHandle);
            internal delegate double BASS_ChannelBytes2Seconds_Delegate(uint InHandle, ulong InPosition);
            internal delegate ulong BASS_ChannelSeconds2Bytes_Delegate(uint InHandle, double InPosition);
            /// <summary>
            /// Length and position share one ulong whose meaning depends on InMode; with
            /// BASS_POS_MUSIC_ORDER it holds the packed order and row described on that enum
            /// member.
            /// </summary>
            internal delegate ulong BASS_ChannelGetLength_Delegate(uint InHandle, EChannelPosMode InMode);
            internal delegate ulong BASS_ChannelGetPosition_Delegate(uint InHandle, EChannelPosMode InMode);
            /// <summary>
            /// The value comes back through the ref float, while the bool return only signals
            /// success or failure.
            /// </summary>
            internal delegate bool BASS_ChannelGetAttribute_Delegate(uint InHandle, EChannelAttribute InAttrib, ref float OutValue);
            internal delegate bool BASS_ChannelSetPosition_Delegate(uint InHandle, ulong InPosition, EChannelPosMode InMode);
            internal delegate bool BASS_ChannelSetAttribute_Delegate(uint InHandle, EChannelAttribute InAttrib, float InValue);
            /// <summary>
            /// The cone angles are ints, unlike the float distances and volume; InMode also accepts
            /// LeaveCurrent, which is -1.
            /// </summary>
            internal delegate bool BASS_ChannelSet3DAttributes_Delegate(uint InHandle, EChannel3DMode InMode, float InMin, float InMax, int InIAngle, int InOAngle, float InOVolume);
            internal delegate bool BASS_ChannelSet3DPosition_Delegate(uint InHandle, ref Vector3 InPosition, ref Vector3 InOrientation, ref Vector3 InVelocity);
            internal delegate bool BASS_ChannelPlay_Delegate(uint InHandle, bool InRestart);
            internal delegate bool BASS_ChannelPause_Delegate(uint InHandle);
            internal delegate bool BASS_ChannelStop_Delegate(uint InHandle);
            internal delegate uint BASS_SampleGetChannel_Delegate(uint InSample, bool InOnlyNew);
            /// <summary>
            /// The uint array's length is not passed alongside it, so the caller chooses its size.
            /// </summary>
            internal delegate uint BASS_SampleGetChannels_Delegate(uint InSample, uint[] InChannels);
            /// <summary>
            /// ESampleLoadFlags is uint-based, so its Unicode bit 0x80000000 fits without becoming
            /// negative; the returned uint handle is what BASS_SampleFree later takes.
            /// </summary>
            internal delegate uint BASS_SampleLoad_Delegate(bool InMem, IntPtr InFile, ulong InOffset, uint InLength, uint InMax, ESampleLoadFlags InFlags);
            internal delegate bool BASS_SampleFree_Delegate(uint InHandle);
            /// <summary>
            /// Unlike BASS_SampleLoad, this takes no max-count argument, and its flags come before
            /// a trailing InFrequency; the returned handle pairs with BASS_MusicFree.
            /// </summary>
            internal delegate uint BASS_MusicLoad_Delegate(bool InMem, IntPtr InFile, ulong InOffset, uint InLength, EMusicLoadFlags InFlags, uint InFrequency);
            internal delegate bool BASS_MusicFree_Delegate(uint InHandle);
        }
    }
}
