using System.Collections.Generic;

namespace dalbeVia.Net
{
	/// <summary>
	/// Sequencing state and packet queues for a connection; acts as a channel for NetOps
	/// </summary>
	public class NetChannel
	{
		/// <summary>
		/// 65535 / 2 = 32767 and 65535 / 4 = 16383 in integer division; this is half and a quarter
		/// of the sequence space.
		/// </summary>
		private const ushort SEQ_OVER_2 = ushort.MaxValue / 2;
		private const ushort SEQ_OVER_4 = ushort.MaxValue / 4;

		// received packet bitmasks, by send type
		public uint[] ReceivedPackets { get; private set; }

		// bitmasks of what sequences were sent, a bit will be 1 if sent
		public uint[] SentPackets { get; private set; }

		// the current sequence; the next packet we send will have this 
		// sequence number, safe to assume that the value here is always
		// equal to the last sequence number we sent + 1
		public ushort[] SeqNumbers { get; private set; }

		// the sequence we last received for each packet send type
		public ushort[] RemoteSeqNumbers { get; private set; }

		// the name of the connection, useful for debugging
		public string Name { get; private set; }

		// used to determine if the sequences have been synced by the remote
		public bool IsSeqInit { get; private set; }

		// packets we have received that have been fragmented by the remote and we are
		// waiting on additional fragments in order to compile the packet
		protected internal List<NetPacket> FragmentsToParse { get; private set; }

		// packets we have received the fragments of (if any) and can be decoded and processed
		protected internal List<NetPacket> PacketsToParse { get; private set; }

		// packets we want to send when the networking system Tick()'s
		protected internal List<NetPacket> PacketsToSend { get; private set; }

		// all outgoing ack keys for this channel
		protected internal List<ushort> Acks { get; private set; }

		// cached static so we don't keep calculating the number of elements each time
		private static readonly int NumSendTypes = System.Enum.GetNames(typeof(ENetSendType)).Length;

		// constructor
		public NetChannel(string InName)
		{
			// Every array is indexed by the byte value of an ENetSendType, so there is one slot
			// per send type.
			ReceivedPackets		= new uint[NumSendTypes];
            SentPackets			= new uint[NumSendTypes];
			SeqNumbers			= new ushort[NumSendTypes];
			RemoteSeqNumbers	= new ushort[NumSendTypes];

			Name				= InName;
			IsSeqInit			= false;

			// start sequence at a non-degen value; 0 is used for init
			var rand = new System.Random();
			// Random.Next leaves out the upper bound, so the start falls in 1..65534 and never
			// equals 0.
			var initSeq = (ushort) rand.Next(1, ushort.MaxValue);
			for (int i = 0; i < NumSendTypes; i++)
			{
				SeqNumbers[i] = initSeq;
			}

			FragmentsToParse	= new List<NetPacket>();
			PacketsToParse		= new List<NetPacket>();
			PacketsToSend		= new List<NetPacket>();
			Acks				= new List<ushort>();
		}

		// determine if a sequence has occurred in the future of another sequence; accounts for sequence wrap-arounds.
		// consider this function used by the client and the server when they attempt to decipher the sequence numbers
		// packets are read in a kind of jumbled order, the sequence numbers they hold are much more accurate than a 
		// simple comparison, such as inSeq > lastSeq or inSeq < lastSeq. This allows both the client and the server to
		// reject late packets, duplicate packets, and still resume connection when the counter loops back to 0.
		public virtual bool IsMoreRecentSeq(ushort InNew, ushort InLast)
		{
			// Example: the new value 2 against the last value 65530 counts as more recent because
			// the gap of 65528 exceeds 32767, which covers the wrap; equal values never count.
			return (InNew > InLast && (InNew - InLast) <= SEQ_OVER_2) ||
				   (InNew < InLast && ((InLast - InNew) > SEQ_OVER_2));
		}

		// check if a new sequence is directly after the last sequence given the packet type the sequence belongs to
		public virtual bool IsNextSeq(ushort InNew, byte InSendTypeByte)
		{
			// The cast wraps 65535 + 1 around to 0, so the sequence after 65535 is 0.
			return InNew == (ushort) (RemoteSeqNumbers[InSendTypeByte] + 1);
		}

		// initialize the channel with a starting sequence
		public virtual void Initialize(ushort InStart)
		{
			// start one behind; it's set when it's incremented
			InStart--;

			// The remote start is decremented first, so IsNextSeq succeeds for InStart itself;
			// with a start of 0 the stored value becomes 65535.
			for (var i = 0; i < NumSendTypes; i++)
			{
				RemoteSeqNumbers[i] = InStart;
			}
			IsSeqInit = true;
		}

	}

}
