/*
 * Wraps a 16-bit channel identifier with value equality so handles can be compared and used as
 * dictionary keys; Create reads one from a NetBuffer's current Position, consuming two bytes, and
 * returns null when fewer than Size bytes remain.
 */
using System;

namespace dalbeVia.Net
{
    /// <summary>
	/// Identifier for connections
	/// </summary>
	public class NetChannelHandle : IEquatable<NetChannelHandle>
	{	
		// for writing/reading on packets
		public const int Size = sizeof(ushort);

		// unique identifier for this channel
		public ushort Handle { get; private set; }


		public static NetChannelHandle Create(NetBuffer InBuffer)
		{
			if (InBuffer.BytesToRead < Size)
			{
				return null;
			}

			var handle = InBuffer.ReadUInt16();
			return new NetChannelHandle(handle);
		}

		// constructor
		public NetChannelHandle(ushort InHandle)
		{
			Handle = InHandle;
		}

		// equality checking
		public bool Equals(NetChannelHandle InHandle)
		{
			if (InHandle == null) { return false; }
			return (Handle == InHandle.Handle);
		}

		public override string ToString()
		{
			return Handle.ToString();
		}

		public override int GetHashCode()
		{
			return Handle.GetHashCode();
		}

		/// <summary>
		/// Both Equals overloads and GetHashCode use only Handle, so instances with the same number
		/// are equal and hash alike.
		/// </summary>
		public override bool Equals(object InObject)
		{
			var RetVal = InObject as NetChannelHandle;
			if (RetVal == null)
			{
				return false;
			}

			return Equals(RetVal);
		} 
	}

}
