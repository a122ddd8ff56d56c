using System;
using System.Diagnostics;

namespace dalbeVia.Net
{
	public class NetPacket
	{
		/// <summary>
		/// Гарантированный достовирный заголовок включает в себя:
		/// - 2 байта специальная битовая маска (QQ_ QQQQ_ QQQQ) разбитое на три ниже перечисленные значения.
		/// 1. {0..511} размер пакета, в байтах.
		/// 3. {0..3} тип отправки:
		///    - {0} Unreliable - Ненадежная отправка (UDP).
		///    - {1} Reliable - Надежная отправка (TCP).
		///    - {2} ReliableSequenced - Надежная отправка с фрагментацией в порядке поступления.
		///    - {3} Reserved - Зарезервировано.
		/// 4. {0..15} тип пакета.
		/// </summary>
		private const int MIN_HEADER_SIZE = 4;

		private const int NUM_SIZE_BITS = 9;
		private const int NUM_SEND_TYPE_BITS = 3;
		private const int NUM_PACKET_TYPE_BITS = 4;

		/// <summary>
		/// Указатель на объект передачи, которому принадлежит пакет.
		/// </summary>
		public NetChannelHandle ChannelHandle;
		
		/// <summary>
		/// Определяет тип отправки пакета.
		/// </summary>
		public ENetSendType SendType;
		
		/// <summary>
		/// Определяет тип пакета.
		/// </summary>
		public EPacketType PacketType;

		/// <summary>
		/// Порядоковый номер пакета (необходим для надежного пакета).
		/// </summary>
		public ushort SeqNumber;

		/// <summary>
		/// Оставшиеся фрагменты этого пакета (необходимо при App или при наличии более, чем одного фрагмента).
		/// </summary>
		public byte FragmentsLeft;
		
		/// <summary>
		/// Буфер приложения.
		/// </summary>
		public NetBuffer Payload;

		/// <summary>
		/// Когда этот пакет был подготовлен к отправке.
		/// </summary>
		public Stopwatch TravelTimer;

		/// <summary>
		/// Подготовленный пакет для отправки с данными.
		/// </summary>
		public byte[] SendData;

		public int HeaderSize
		{
			get
			{
				var headerSize = MIN_HEADER_SIZE;
				if (SendType == ENetSendType.ReliableSequenced)
					++headerSize;
				if (SendType != ENetSendType.Unreliable)
					headerSize += 2; // Seq
				return headerSize;
			}
		}

		public int PacketSize => this.HeaderSize + (this.Payload?.Data.Length ?? 0);

		/// <summary>
		/// Пробует получить пакет из буфера данных.
		/// </summary>
		/// <param name="InDataBuffer">Буфер данных для проверки</param>
		/// <returns>В случае с успехом - экземпляр пакета. Иначе, NULL.</returns>
		/// <remarks>Смещение памяти буфера данных сдвигается вправо после успешной проверки.</remarks>
		public static NetPacket FromDataBuffer(NetBuffer InDataBuffer)
		{
			if (InDataBuffer.BytesToRead < MIN_HEADER_SIZE)
				return null;

			// Специальный битовый маска:
			// - (MSB) Bit 0..8 = PacketSize (Size)
			// - (MSB) Bit 9..11 = Send Type (NetSendType)
			// - (MSB) Bit 12..15 = Packet Type (NetPacketType)
			var specialBitMask = InDataBuffer.PeekUInt16();
			var packetSize = (ushort)(specialBitMask >> (16 - NUM_SIZE_BITS));
			if (packetSize <= 0 || InDataBuffer.Data.Length != packetSize)
				return null;

			// Read packet header
			var packetBuffer = new NetBuffer(InDataBuffer.ReadBytes(packetSize));
			packetBuffer.Position += sizeof(ushort); // Skip bit mask
			
			var sendType = (ENetSendType)((specialBitMask >> NUM_PACKET_TYPE_BITS) & ((1 << NUM_SEND_TYPE_BITS) - 1));
			var packetType = (EPacketType)(specialBitMask & ((1 << NUM_PACKET_TYPE_BITS) - 1));
			var channelHandle = new NetChannelHandle(packetBuffer.ReadUInt16());
			byte fragmentsLeft = 0;

			if (sendType == ENetSendType.ReliableSequenced)
			{
				if (packetBuffer.BytesToRead < sizeof(byte))
					return null;

				fragmentsLeft = packetBuffer.ReadByte();
			}
		
			ushort seqNum = 0;
			if (sendType != ENetSendType.Unreliable)
			{
				if (packetBuffer.BytesToRead < sizeof(ushort))
					return null;

				seqNum = packetBuffer.ReadUInt16();
			}

			// Trim buffer
			packetBuffer.Cut();

			// Generate packet
			return new NetPacket(channelHandle, sendType, packetType, packetBuffer, fragmentsLeft, seqNum);
		}

		public NetPacket(NetChannelHandle InChannel, ENetSendType InSendType, EPacketType InType, NetBuffer InPayload = null, byte InFragmentsLeft = 0, ushort InSeqNumber = 0)
		{
			this.ChannelHandle = InChannel;
			this.SendType = InSendType;
			this.PacketType = InType;
			this.Payload = InPayload;
			this.FragmentsLeft = InFragmentsLeft;
			this.SeqNumber = InSeqNumber;

			this.TravelTimer = new Stopwatch();
		}
		
		/// <summary>
		/// Подготавливает пакет к отправке.
		/// </summary>
		public virtual void Build(ushort InSeqNumber)
		{
			this.SeqNumber = InSeqNumber;
			this.SendData = new byte[this.PacketSize];

			// Write Packet Header
			var specialBitMask = (ushort)((this.SendData.Length << 7) | (byte)this.SendType << NUM_PACKET_TYPE_BITS | (byte)this.PacketType);
			System.Array.Copy(BitConverter.GetBytes(specialBitMask), 0, this.SendData, 0, 2);
			System.Array.Copy(BitConverter.GetBytes(this.ChannelHandle.Handle), 0, this.SendData, 2, 2);

			// Add Fragmentation if needed.
			if (this.SendType == ENetSendType.ReliableSequenced)
				this.SendData[MIN_HEADER_SIZE] = this.FragmentsLeft;

			// Set packet Sequence Number
			if (this.SendType != ENetSendType.Unreliable)
				System.Array.Copy(BitConverter.GetBytes(this.SeqNumber), 0, this.SendData, this.HeaderSize - 2, 2);

			// Add data
			if (this.Payload != null)
				System.Array.Copy(this.Payload.Data, 0, this.SendData, this.HeaderSize, this.Payload.Data.Length);
		}
	}
}
