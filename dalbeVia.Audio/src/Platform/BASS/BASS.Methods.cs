using System;
using System.Text;
using dalbeVia.Core;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.InteropServices;
namespace dalbeVia.Audio.Platform.BASS
{
    internal static partial class BASS
    {
        /// <summary>
        /// Unlike the other wrappers this one has no null check, so it throws if the export was
        /// never bound.
        /// </summary>
        public static EBASSErrorCode GetErrorCode()
        {
            return BASS.Methods.BASS_ErrorGetCode.Invoke();
        }
        public static string GetVersion()
        {
            byte[] Data = BitConverter.GetBytes(BASS.Methods.BASS_GetVersion.Invoke());
            return $"{Data[3]}.{Data[2]}.{Data[1]}.{Data[0]}";
        }
        public static bool Init(int InDevice, uint InFrequency, EInitFlags InFlags, IntPtr InWindow, IntPtr InId)
        {
            // A missing export reads as failure, which callers can't tell apart from a native
            // failure, and GetErrorCode then reports nothing about it.
            if (BASS.Methods.BASS_Init == null)
            {
                return false;
            }
            return BASS.Methods.BASS_Init.Invoke(InDevice, InFrequency, InFlags, InWindow, InId);
        }
        public static bool Free()
        {
            if (BASS.Methods.BASS_Free == null)
            {
                return false;
            }
            return BASS.Methods.BASS_Free.Invoke();
        }
        public static bool SetVolume(float InVolume)
        {
            if (BASS.Methods.BASS_SetVolume == null)
            {
                return false;
            }
            return BASS.Methods.BASS_SetVolume.Invoke(InVolume);
        }
        public static void Apply3D()
        {
            if (BASS.Methods.BASS_Apply3D == null)
            {
                return;
            }
            BASS.Methods.BASS_Apply3D.Invoke();
        }
        public static bool SetEAXParameters(int InEnv, float InVolume, float InDecay, float InDamp)
        {
            if (BASS.Methods.BASS_SetEAXParameters == null)
            {
                return false;
            }
            return BASS.Methods.BASS_SetEAXParameters.Invoke(InEnv, InVolume, InDecay, InDamp);
        }
        public static bool Set3DFactors(float InDist, float InRoll, float InDopp)
        {
            if (BASS.Methods.BASS_Set3DFactors == null)
            {
                return false;
            }
            return BASS.Methods.BASS_Set3DFactors.Invoke(InDist, InRoll, InDopp);
        }
        public static bool Set3DPosition(Vector3 InPosition, Vector3 InVelocity, Vector3 InFront, Vector3 InTop)
        {
            if (BASS.Methods.BASS_Set3DPosition == null)
            {
                return false;
            }
            return BASS.Methods.BASS_Set3DPosition.Invoke(ref InPosition, ref InVelocity, ref InFront, ref InTop);
        }
        public static EChannelStatus ChannelIsActive(uint InHandle)
        {
            if (BASS.Methods.BASS_ChannelIsActive == null)
            {
                // Stopped is the fallback when unbound, so callers see an idle channel rather than
                // an error.
                return EChannelStatus.Stopped;
            }
            return BASS.Methods.BASS_ChannelIsActive.Invoke(InHandle);
        }
        public static double ChannelBytes2Seconds(uint InHandle, ulong InPosition)
        {
            if (BASS.Methods.BASS_ChannelBytes2Seconds == null)
            {
                // Zero is both the unbound fallback and a valid position, so a zero here proves
                // nothing.
                return 0;
            }
            return BASS.Methods.BASS_ChannelBytes2Seconds.Invoke(InHandle, InPosition);
        }
        public static ulong ChannelSeconds2Bytes(uint InHandle, double InPosition)
        {
            if (BASS.Methods.BASS_ChannelSeconds2Bytes == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_ChannelSeconds2Bytes.Invoke(InHandle, InPosition);
        }
        public static ulong ChannelGetLength(uint InHandle, EChannelPosMode InMode)
        {
            if (BASS.Methods.BASS_ChannelGetLength == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_ChannelGetLength.Invoke(InHandle, InMode);
        }
        public static ulong ChannelGetPosition(uint InHandle, EChannelPosMode InMode)
        {
            if (BASS.Methods.BASS_ChannelGetPosition == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_ChannelGetPosition.Invoke(InHandle, InMode);
        }
        public static bool ChannelGetAttribute(uint InHandle, EChannelAttribute InAttrib, ref float OutValue)
        {
            if (BASS.Methods.BASS_ChannelGetAttribute == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelGetAttribute.Invoke(InHandle, InAttrib, ref OutValue);
        }
        public static bool ChannelSetPosition(uint InHandle, ulong InPosition, EChannelPosMode InMode)
        {
            if (BASS.Methods.BASS_ChannelSetPosition == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelSetPosition.Invoke(InHandle, InPosition, InMode);
        }
        public static bool ChannelSetAttribute(uint InHandle, EChannelAttribute InAttrib, float InValue)
        {
            if (BASS.Methods.BASS_ChannelSetAttribute == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelSetAttribute.Invoke(InHandle, InAttrib, InValue);
        }
        public static bool ChannelSet3DAttributes(uint InHandle, EChannel3DMode InMode, float InMin, float InMax, int InIAngle, int InOAngle, float InOutVol)
        {
            if (BASS.Methods.BASS_ChannelSet3DAttributes == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelSet3DAttributes.Invoke(InHandle, InMode, InMin, InMax, InIAngle, InOAngle, InOutVol);
        }
        public static bool ChannelSet3DPosition(uint InHandle, Vector3 InPosition, Vector3 InOrientation, Vector3 InVelocity)
        {
            if (BASS.Methods.BASS_ChannelSet3DPosition == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelSet3DPosition.Invoke(InHandle, ref InPosition, ref InOrientation, ref InVelocity);
        }
        public static bool ChannelPlay(uint InHandle, bool InRestart)
        {
            if (BASS.Methods.BASS_ChannelPlay == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelPlay.Invoke(InHandle, InRestart);
        }
        public static bool ChannelPause(uint InHandle)
        {
            if (BASS.Methods.BASS_ChannelPause == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelPause.Invoke(InHandle);
        }
        public static bool ChannelStop(uint InHandle)
        {
            if (BASS.Methods.BASS_ChannelStop == null)
            {
                return false;
            }
            return BASS.Methods.BASS_ChannelStop.Invoke(InHandle);
        }
        /// <summary>
        /// A zero handle means failure, whether from an unbound export or from the native call.
        /// </summary>
        public static uint SampleGetChannel(uint InSample, bool InOnlyNew)
        {
            if (BASS.Methods.BASS_SampleGetChannel == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_SampleGetChannel.Invoke(InSample, InOnlyNew);
        }
        public static uint SampleGetChannels(uint InSample, uint[] InChannels)
        {
            if (BASS.Methods.BASS_SampleGetChannels == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_SampleGetChannels.Invoke(InSample, InChannels);
        }
        public static uint SampleLoad(string InFileName, ulong InOffset, uint InLength, uint InMax, ESampleLoadFlags InFlags)
        {
            if (BASS.Methods.BASS_SampleLoad == null)
            {
                return 0;
            }
            // On Windows, ANSI marshalling would lose characters outside the system code page, so
            // the name goes as UTF-16 with the Unicode flag there, and whenever the caller sets it.
            bool Unicode = OperatingSystem.IsWindows() || InFlags.HasFlag(ESampleLoadFlags.Unicode);
            IntPtr FileNamePtr = Unicode ? Marshal.StringToHGlobalUni(InFileName) : Marshal.StringToHGlobalAnsi(InFileName);
            // The native side only reads the name during the call, so the buffer can be freed
            // right after.
            uint Handle = BASS.Methods.BASS_SampleLoad.Invoke(false, FileNamePtr, InOffset, InLength, InMax, Unicode ? InFlags | ESampleLoadFlags.Unicode : InFlags);
            // Not wrapped in try/finally; if Invoke throws, this buffer leaks.
            Marshal.FreeHGlobal(FileNamePtr);
            return Handle;
        }
        /// <summary>
        /// The caller owns InDataPtr, and the memory must hold at least InOffset + InLength bytes.
        /// </summary>
        public static uint SampleLoad(IntPtr InDataPtr, ulong InOffset, uint InLength, uint InMax, ESampleLoadFlags InFlags)
        {
            if (BASS.Methods.BASS_SampleLoad == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_SampleLoad.Invoke(true, InDataPtr, InOffset, InLength, InMax, InFlags);
        }
        public static bool SampleFree(uint InHandle)
        {
            if (BASS.Methods.BASS_SampleFree == null)
            {
                return false;
            }
            return BASS.Methods.BASS_SampleFree.Invoke(InHandle);
        }
        public static uint MusicLoad(string InFileName, ulong InOffset, uint InLength, EMusicLoadFlags InFlags, uint InFrequency)
        {
            if (BASS.Methods.BASS_MusicLoad == null)
            {
                return 0;
            }
            // Same name encoding and buffer-lifetime rules as loading a sample from a file.
            bool Unicode = OperatingSystem.IsWindows() || InFlags.HasFlag(EMusicLoadFlags.Unicode);
            IntPtr FileNamePtr = Unicode ? Marshal.StringToHGlobalUni(InFileName) : Marshal.StringToHGlobalAnsi(InFileName);
            uint Handle = BASS.Methods.BASS_MusicLoad.Invoke(false, FileNamePtr, InOffset, InLength, Unicode ? InFlags | EMusicLoadFlags.Unicode : InFlags, InFrequency);
            Marshal.FreeHGlobal(FileNamePtr);
            return Handle;
        }
        public static uint MusicLoad(IntPtr InDataPtr, ulong InOffset, uint InLength, EMusicLoadFlags InFlags, uint InFrequency)
        {
            if (BASS.Methods.BASS_MusicLoad == null)
            {
                return 0;
            }
            return BASS.Methods.BASS_MusicLoad.Invoke(true, InDataPtr, InOffset, InLength, InFlags, InFrequency);
        }
        public static bool MusicFree(uint InHandle)
        {
            if (BASS.Methods.BASS_MusicFree == null)
            {
                return false;
            }
            return BASS.Methods.BASS_MusicFree.Invoke(InHandle);
        }
        /// <summary>
        /// Conditional means callers' invocations are dropped entirely outside DEBUG builds,
        /// including evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LogErrors(Log InLog)
        {
        }
    }
}
