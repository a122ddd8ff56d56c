using System;
using System.Runtime.InteropServices;

namespace dalbeVia.Graphics.Platform.XInput
{
	/// <summary>
	/// XInput2 event types (XI2.h) that are selected through an XIEventMask.
	/// </summary>
	public enum EXIEventType
	{
		RawMotion = 17,
	}

	/// <summary>
	/// XInput2.h XIEventMask (16 bytes): the device and a byte mask with one bit per event type.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XIEventMask
	{
		public int DeviceId;
		public int MaskLength;
		public IntPtr MaskPtr;
	}

	/// <summary>
	/// XInput2.h XIValuatorState: Values holds one double per bit set in Mask.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XIValuatorState
	{
		public int MaskLen;
		public IntPtr Mask;
		public IntPtr Values;
	}

	/// <summary>
	/// XInput2.h XIRawEvent (96 bytes), the cookie data of a raw event; RawValues are the unaccelerated
	/// values, packed like Valuators.Values.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XIRawEvent
	{
		public int Type;
		public IntPtr Serial;
		public int SendEvent;
		public IntPtr Display;
		public int Extension;
		public int EvType;
		public IntPtr Time;
		public int DeviceId;
		public int SourceId;
		public int Detail;
		public int Flags;
		public XIValuatorState Valuators;
		public IntPtr RawValues;
	}
}
