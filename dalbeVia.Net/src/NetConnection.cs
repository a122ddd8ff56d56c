/*
 * Runs one link to a remote endpoint over the owner's socket: a handshake that trades a public
 * key, an encrypted symmetric key and encrypted setup data, then numbered channels that carry
 * unreliable, sequenced and reliable packets. The owner calls Tick on a schedule to run timeouts,
 * flush acknowledgements, resend unacknowledged reliable packets and send pings. Receive turns
 * each datagram into a packet, TryParsePacket applies acknowledgement, duplicate and ordering
 * rules, and ParsePacket reassembles fragments and dispatches by packet type. Status changes,
 * approval requests and data payloads reach the application as NetMessage objects through
 * Owner.WriteMessage. Channel 0 carries the handshake and must be initialized with the peer's
 * sequence number before other traffic on it passes IsValidChannelPacket.
 */
using dalbeVia.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace dalbeVia.Net
{
    public class NetConnection
    {
        public AsymmetricEncryptor Encryptor { get; private set; }
        public ReadOnlyDictionary<NetChannelHandle, NetChannel> Channels { get; private set; }
        public NetPeer Owner { get; private set; }
        public ENetStatus Status { get; private set; }
        public IPEndPoint RemoteEP { get; private set; }
        public float Ping { get; private set; }
        public float ProcessTime { get; private set; }
        public int PacketCongestion { get; private set; }
        /// <summary>
        /// Stays true until Establish runs, which happens either on Accept or on receiving
        /// ConnectAccept.
        /// </summary>
        public bool IsPending { get; private set; }
        /// <summary>
        /// Handle 0 carries handshake, channel open and close, disconnect, ping and pong packets;
        /// acknowledgements go out on each channel's own handle.
        /// </summary>
        public static readonly NetChannelHandle ConnectionChannelHandle = new NetChannelHandle(0);
        /// <summary>
        /// Largest packet Send will transmit in one datagram; larger ReliableSequenced packets are
        /// split by SendFragmented, and other larger ones are logged and dropped.
        /// </summary>
        public const int BUFFER_SIZE = 508;
        private const string BEGIN_SEND_TO_TEXT = "[BeginSendTo]";
        private const string END_SEND_TO_TEXT = "[EndSendTo]";
        /// <summary>
        /// Acts as the floor of the resend wait in milliseconds: with Ping 100 the wait is max(150,
        /// 500) = 500, with Ping 400 it is max(600, 500) = 600.
        /// </summary>
        private const float MAX_RESEND_TIME = 500F;
        private const float RESEND_TIME_MULTIPLIER = 1.5F;
        /// <summary>
        /// Each acknowledgement is a ushort, so a full batch is 400 payload bytes.
        /// </summary>
        private const int MAX_ACKS = 200;

        private Dictionary<NetChannelHandle, NetChannel> _Channels;
        /// <summary>
        /// Maps a locally opened channel to the sequence number of the OpenChannel packet
        /// announcing it; the peer echoes that number back to confirm.
        /// </summary>
        private Dictionary<NetChannelHandle, ushort> _PendingChannelCreations;
        /// <summary>
        /// Pings awaiting their pong, in send order; _Pings holds the finished samples that are
        /// averaged.
        /// </summary>
        private List<NetPing> _SentPings;
        private List<NetPing> _Pings;
        private NetChannel _ConnectionChannel;
        /// <summary>
        /// Set only when this side answers a peer's Disconnect; the acknowledgement of this packet
        /// completes the disconnect in ReceivedAcknowledge.
        /// </summary>
        private NetPacket _DisconnectPacket;
        /// <summary>
        /// Reused for every Receive, cleared before each datagram is copied in.
        /// </summary>
        private NetBuffer _DataBuffer;
        private NetBuffer _SetupBuffer;
        /// <summary>
        /// Accumulates from construction and is reset only by a received pong, so a link that stops
        /// answering pings is dropped once it reaches ConnectionTimeout.
        /// </summary>
        private float _ConnectionTimer;
        private float _LingerTimer;
        private float _PingTimer;
        private uint _PingCounter;
        private bool _SentRequestPublicKey;
        private bool _SentConnect;
        /// <summary>
        /// Makes ReceivedDisconnect finish immediately instead of replying with a Disconnect and
        /// waiting for its acknowledgement.
        /// </summary>
        private bool _IsForcedDisconnect;

        public NetConnection(NetPeer InOwner, IPEndPoint InRemoteEP, NetBuffer InSetupBuffer)
        {
            if (InOwner == null)
            {
                throw new ArgumentNullException("InOwner");
            }
            if (InRemoteEP == null)
            {
                throw new ArgumentNullException("InRemoteEP");
            }

            Owner = InOwner;
            RemoteEP = InRemoteEP;
            _DataBuffer = new NetBuffer(new byte[0]);
            _SetupBuffer = InSetupBuffer;
            _Channels = new Dictionary<NetChannelHandle, NetChannel>();
            _PendingChannelCreations = new Dictionary<NetChannelHandle, ushort>();
            _SentPings = new List<NetPing>();
            _Pings = new List<NetPing>();
            Encryptor = new AsymmetricEncryptor();
            Channels = new ReadOnlyDictionary<NetChannelHandle, NetChannel>(_Channels);
            // Starting from Disconnected makes the following SetStatus differ from the current
            // value, so a StatusChanged message for Connecting is written.
            Status = ENetStatus.Disconnected;
            IsPending = true;

            SetStatus(ENetStatus.Connecting);
            // The connection channel exists from the start so handshake packets can be queued and
            // parsed before it is initialized.
            _ConnectionChannel = AddChannel(ConnectionChannelHandle, "Connection");
        }

        public virtual void OpenChannel(NetChannelHandle InHandle, string InName)
        {
            if (InHandle == null)
            {
                throw new ArgumentNullException("InHandle");
            }
            // Channels cannot be opened once disconnecting starts or when the owner disallows it.
            if (Status >= ENetStatus.Disconnecting || !Owner.CanOpenChannel)
            {
                return;
            }

            // AddChannel returns null for a handle already in use, in which case nothing is
            // announced.
            NetChannel Channel = AddChannel(InHandle, InName);
            if (Channel != null)
            {
                // Announces the handle, this side's first sequence number and the name; the
                // packet's sequence number is assigned inside Send, so it is read only after the
                // call.
                NetPacket Packet = SendOpenChannel(InHandle, Channel.SeqNumbers[0],
                    (NetBuffer Buffer) =>
                    {
                        Buffer.AppendString(InName);
                    });
                _PendingChannelCreations.Add(InHandle, Packet.SeqNumber);
            }
        }

        public virtual void CloseChannel(NetChannelHandle InHandle)
        {
            if (InHandle == null)
            {
                throw new ArgumentNullException("InHandle");
            }
            // An unknown handle is ignored, so closing twice sends nothing the second time.
            if (!RemoveChannel(InHandle))
            {
                return;
            }

            if (_PendingChannelCreations.ContainsKey(InHandle))
            {
                _PendingChannelCreations.Remove(InHandle);
            }
            // Only statuses up to Connected still tell the peer; once disconnecting starts the
            // channel is dropped locally.
            if (Status <= ENetStatus.Connected)
            {
                SendCloseChannel(InHandle);
            }
        }

        public virtual void Accept()
        {
            // Accept only has an effect while the handshake is still in progress.
            if (Status > ENetStatus.Connecting)
            {
                return;
            }

            NetBuffer Buffer = new NetBuffer(new byte[0]);
            // Sends this side's first connection-channel sequence number so the peer can
            // initialize its copy of channel 0.
            Buffer.AppendUInt16(_ConnectionChannel.SeqNumbers[0]);
            Send(new NetPacket(ConnectionChannelHandle, ENetSendType.Reliable, EPacketType.ConnectAccept, Buffer));

            // The server side becomes Connected right after sending the accept, without waiting
            // for its acknowledgement.
            Establish();
        }

        public virtual void Disconnect()
        {
            Disconnect((NetBuffer)null);
        }

        public virtual void Disconnect(NetBuffer InBuffer)
        {
            Disconnect(InBuffer, false);
        }

        public virtual void Disconnect(string InReason)
        {
            if (InReason == null)
            {
                throw new ArgumentNullException("InReason");
            }

            NetBuffer Buffer = new NetBuffer(new byte[0]);
            Buffer.AppendString(InReason);
            Disconnect(Buffer);
        }

        protected internal virtual bool Tick(float InDeltaTime)
        {
            // Either timer can drop the connection; a false return means it is now Disconnected
            // and nothing else runs this tick.
            if (!TickTimeout(InDeltaTime) || !TickLinger(InDeltaTime))
            {
                return false;
            }

            // Acks go out before resends so that acknowledgements received by the peer can stop
            // its resends as soon as possible.
            SendAcks();
            ResendPackets();
            TickPing(InDeltaTime);
            return true;
        }

        protected internal virtual bool Send(NetPacket InPacket, bool InIsResend = false)
        {
            // While disconnecting only Disconnect and Acknowledge packets leave, and while
            // connecting only handshake types up to ConnectAccept do, relying on the status and
            // packet-type enums being ordered.
            if (Status == ENetStatus.Disconnected ||
                (Status == ENetStatus.Disconnecting && InPacket.PacketType != EPacketType.Disconnect && InPacket.PacketType != EPacketType.Acknowledge) ||
                (Status == ENetStatus.Connecting && InPacket.PacketType > EPacketType.ConnectAccept))
            {
                return false;
            }
            // SendFragmented sends the pieces itself, so false here does not mean the data was
            // lost.
            if (InPacket.PacketSize > BUFFER_SIZE)
            {
                if (InPacket.SendType == ENetSendType.ReliableSequenced)
                {
                    SendFragmented(InPacket);
                }
                else
                {
                    Owner.NetLog?.WriteLine($"{nameof(Send)}: {nameof(InPacket)}.{nameof(NetPacket.PacketSize)} > {BUFFER_SIZE}", ELogType.Error);
                }
                return false;
            }

            NetChannel Channel = GetChannel(InPacket.ChannelHandle);
            bool bIsReliable = InPacket.SendType == ENetSendType.Reliable || InPacket.SendType == ENetSendType.ReliableSequenced;
            // Reliable packets are queued before the channel check, so one sent on a channel not
            // yet initialized stays queued with its timer stopped and ResendPackets sends it once
            // the channel passes.
            if (Channel != null && bIsReliable && !InIsResend)
            {
                Channel.PacketsToSend.Add(InPacket);
            }
            if (!IsValidChannelPacket(Channel, InPacket))
            {
                return false;
            }

            // A packet is built and numbered only on its first transmission; resends reuse the
            // same sequence number so the peer's acknowledgement matches it.
            if (!InPacket.TravelTimer.IsRunning)
            {
                byte Index = (byte)InPacket.SendType;
                // Each send type has its own counter on the channel; unreliable packets all carry
                // 0.
                InPacket.Build(InPacket.SendType == ENetSendType.Unreliable ? (ushort)0 : Channel.SeqNumbers[Index]++);
                Channel.SentPackets[Index]++;
            }

            // Restarting the timer on every send makes ResendPackets measure the wait since the
            // latest transmission.
            if (bIsReliable)
            {
                if (InPacket.TravelTimer.IsRunning)
                {
                    InPacket.TravelTimer.Reset();
                }
                InPacket.TravelTimer.Start();
            }

            try
            {
                // The send completes asynchronously in AsyncSendTo; the socket travels as the
                // async state so it can be ended there.
                Owner.Socket.BeginSendTo(InPacket.SendData, 0, InPacket.SendData.Length, SocketFlags.None, RemoteEP, AsyncSendTo, Owner.Socket);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException Error)
            {
                Owner.NetLog?.WriteLine($"{BEGIN_SEND_TO_TEXT} {Error.Message}", ELogType.Error);
            }
            // True means the packet was handed to the socket, even if BeginSendTo raised a socket
            // error.
            return true;
        }

        protected internal virtual void Receive(ReceiveInfo InReceiveInfo)
        {
            // Only the NumBytes actually received are copied, since the receive buffer can be
            // larger than the datagram.
            byte[] Received = new byte[InReceiveInfo.NumBytes];
            Array.Copy(InReceiveInfo.Buffer, 0, Received, 0, InReceiveInfo.NumBytes);
            _DataBuffer.Clear();
            _DataBuffer.AppendBytes(Received);

            NetPacket NewPacket = NetPacket.FromDataBuffer(_DataBuffer);
            // The read timer keeps running from when the datagram was read, so ReceivedPing can
            // report how long handling took.
            NewPacket.TravelTimer = InReceiveInfo.ReadTimer;
            TryParsePacket(NewPacket);
        }

        protected internal virtual void SendConnect(byte[] InEncryptedSymmetricKey)
        {
            NetChannel Channel = GetChannel(ConnectionChannelHandle);
            NetBuffer Buffer = new NetBuffer(new byte[0]);
            // Carries this side's first connection-channel sequence number, which the server uses
            // to initialize its channel 0.
            Buffer.AppendUInt16(Channel.SeqNumbers[0]);
            Buffer.AppendBytes(InEncryptedSymmetricKey);
            if (_SetupBuffer != null)
            {
                // The setup data is encrypted with the symmetric key that CreateSymmetricKey set
                // up in ReceivedPublicKey.
                byte[] EncryptedBuffer = Encryptor.Encrypt(_SetupBuffer.Data);
                Buffer.AppendBytes(EncryptedBuffer);
            }
            Send(new NetPacket(ConnectionChannelHandle, ENetSendType.Reliable, EPacketType.Connect, Buffer));
            // ReceivedConnectAccept ignores accepts unless this flag is set.
            _SentConnect = true;
        }

        protected internal virtual void SendRequestPublicKey()
        {
            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.Reliable, EPacketType.RequestPublicKey);
            Send(Packet);
            _SentRequestPublicKey = true;
        }

        protected internal virtual void Drop(ENetDisconnectType InType)
        {
            NetBuffer Buffer = new NetBuffer(new byte[0]);
            Buffer.AppendByte((byte)InType);
            // The flag must be set before ReceivedDisconnect so it skips the reply handshake and
            // goes straight to Disconnected.
            _IsForcedDisconnect = true;
            ReceivedDisconnect(Buffer);
        }

        protected virtual bool TickTimeout(float InDeltaTime)
        {
            _ConnectionTimer += InDeltaTime;
            // ConnectionTimeout is compared with the same units passed to Tick.
            if (_ConnectionTimer >= Owner.Config.ConnectionTimeout)
            {
                Drop(ENetDisconnectType.Timeout);
                return false;
            }
            return true;
        }

        protected virtual bool TickLinger(float InDeltaTime)
        {
            if (Status != ENetStatus.Disconnecting)
            {
                return true;
            }

            // Bounds how long a graceful disconnect may wait for the peer's reply or
            // acknowledgement before being forced.
            _LingerTimer += InDeltaTime;
            if (_LingerTimer >= Owner.Config.LingerTimeout)
            {
                Drop(ENetDisconnectType.LingerTimeout);
                return false;
            }
            return true;
        }

        protected virtual void TickPing(float InDeltaTime)
        {
            if (Status != ENetStatus.Connected)
            {
                return;
            }

            _PingTimer += InDeltaTime;
            if (_PingTimer >= Owner.Config.PingTime)
            {
                // Subtracting rather than zeroing keeps the cadence: with PingTime 1 and an
                // accumulated 1.2 the timer restarts at 0.2.
                _PingTimer -= Owner.Config.PingTime;
                SendPing();
            }
        }

        protected virtual NetChannel GetChannel(NetChannelHandle InHandle)
        {
            _Channels.TryGetValue(InHandle, out NetChannel Channel);
            return Channel;
        }

        /// <summary>
        /// An uninitialized channel accepts nothing, except channel 0 which lets handshake packets
        /// through so its sequence numbers can be set up.
        /// </summary>
        protected virtual bool IsValidChannelPacket(NetChannel InChannel, NetPacket InPacket)
        {
            // A Disconnect passes before the handshake ends too: a peer refused before its accept learns the reason.
            return InChannel != null && (InChannel.IsSeqInit || (InChannel == _ConnectionChannel && (InPacket.PacketType <= EPacketType.ConnectAccept || InPacket.PacketType == EPacketType.Disconnect)));
        }

        protected virtual bool HandleChannelCreation(NetPacket InPacket, NetChannelHandle InHandle, ref NetChannel OutChannel)
        {
            if (!Owner.CanRemoteOpenChannel || InPacket.Payload == null)
            {
                return false;
            }

            // The payload is read past the handle and sequence number already, so the next string
            // is the channel name.
            OutChannel = AddChannel(InHandle, InPacket.Payload.ReadString());
            SendOpenChannel(InHandle, OutChannel.SeqNumbers[0],
                (NetBuffer Buffer) =>
                {
                    // Echoes the sequence number of the peer's OpenChannel packet so the peer's
                    // HandleChannelConfirmation can match it.
                    Buffer.AppendUInt16(InPacket.SeqNumber);
                });

            return true;
        }

        protected virtual bool HandleChannelConfirmation(NetPacket InPacket, NetChannelHandle InHandle)
        {
            if (InPacket.Payload == null || InPacket.Payload.BytesToRead < 2)
            {
                return false;
            }

            ushort InitSeq = InPacket.Payload.ReadUInt16();
            // The reply counts only if it echoes the exact sequence number recorded when this side
            // opened the channel; a match consumes the pending entry.
            bool bResult = _PendingChannelCreations.TryGetValue(InHandle, out ushort PendingSeq) && InitSeq == PendingSeq;
            if (bResult)
            {
                _PendingChannelCreations.Remove(InHandle);
            }
            return bResult;
        }

        protected virtual NetPacket SendOpenChannel(NetChannelHandle InHandle, ushort InInitSeq, Action<NetBuffer> InExtra)
        {
            NetBuffer Buffer = new NetBuffer(new byte[0]);
            Buffer.AppendUInt16(InHandle.Handle);
            Buffer.AppendUInt16(InInitSeq);
            InExtra?.Invoke(Buffer);
            // Sent ReliableSequenced so channel opens and closes reach the peer in order.
            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.ReliableSequenced, EPacketType.OpenChannel, Buffer);
            Send(Packet);
            return Packet;
        }

        protected virtual void SendCloseChannel(NetChannelHandle InHandle)
        {
            NetBuffer Buffer = new NetBuffer(new byte[0]);
            Buffer.AppendUInt16(InHandle.Handle);
            Send(new NetPacket(ConnectionChannelHandle, ENetSendType.ReliableSequenced, EPacketType.CloseChannel, Buffer));
        }

        protected virtual NetChannel AddChannel(NetChannelHandle InHandle, string InName)
        {
            NetChannel Channel = null;
            if (!_Channels.ContainsKey(InHandle))
            {
                // Returns null for an existing handle and leaves that channel untouched.
                _Channels.Add(InHandle, Channel = new NetChannel(InName));
            }
            return Channel;
        }

        protected virtual bool RemoveChannel(NetChannelHandle InHandle)
        {
            if (!_Channels.TryGetValue(InHandle, out NetChannel Channel))
            {
                return false;
            }

            _Channels.Remove(InHandle);
            return true;
        }

        protected virtual void SetStatus(ENetStatus InNewStatus, NetBuffer InBuffer = null)
        {
            if (Status == InNewStatus)
            {
                return;
            }

            NetMessage Message = new NetMessage()
            {
                Sender = this,
                Type = ENetMessageType.StatusChanged,
                ChannelHandle = ConnectionChannelHandle,
                Buffer = new NetBuffer(new byte[] { (byte)InNewStatus, (byte)Status })
            };
            if (InBuffer != null)
            {
                Message.Buffer.AppendBytes(InBuffer.Data);
            }

            // Status is updated before the message is written, so handlers reading Status see the
            // new value.
            Status = InNewStatus;
            Owner.WriteMessage(Message);
        }

        protected virtual void Establish()
        {
            IsPending = false;
            // The owner is told of the accepted connection before the Connected status message is
            // written.
            Owner.OnAccepted(this);
            SetStatus(ENetStatus.Connected);
        }

        protected virtual void Disconnect(NetBuffer InPayload, bool InIsResponse)
        {
            if (Status >= ENetStatus.Disconnecting)
            {
                return;
            }

            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.Reliable, EPacketType.Disconnect, InPayload);
            // A reply Disconnect carries no payload and is kept so that its acknowledgement can
            // complete the disconnect.
            if (InIsResponse)
            {
                _DisconnectPacket = Packet;
                _DisconnectPacket.Payload = null;
            }
            // The status message carries the reason payload, which on a reply is the reason the
            // peer sent.
            SetStatus(ENetStatus.Disconnecting, InPayload);
            Send(Packet);
        }

        protected virtual void AsyncSendTo(IAsyncResult InResult)
        {
            Socket Sock = InResult.AsyncState as Socket;
            try
            {
                Sock.EndSendTo(InResult);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException SocketError)
            {
                Owner.NetLog?.WriteLine($"{END_SEND_TO_TEXT} {SocketError.Message}");
            }
        }

        protected virtual void ProcessPing(NetPing InNewPing)
        {
            // Keeps a moving window of the last StoredPings samples: with samples 100, 110 and 120
            // the Ping average is 110.
            _Pings.Add(InNewPing);
            while (_Pings.Count > Owner.Config.StoredPings)
            {
                _Pings.RemoveAt(0);
            }
            float AccumulatedPing = 0, AccumulatedProcessTime = 0;
            foreach (NetPing Ping in _Pings)
            {
                AccumulatedPing += Ping.Ping;
                AccumulatedProcessTime += Ping.ProcessTime;
            }
            Ping = AccumulatedPing / _Pings.Count;
            ProcessTime = AccumulatedProcessTime / _Pings.Count;
        }

        protected virtual void SendFragmented(NetPacket InPacket)
        {
            // Example with a 10-byte header: ChunkSize 498, a 1200-byte payload gives 1200 / 498 +
            // 1 = 3 fragments of 498, 498 and 204 bytes.
            int ChunkSize = BUFFER_SIZE - InPacket.HeaderSize;
            int NumFragments = InPacket.Payload.Data.Length / ChunkSize + 1; // At least 1.
            // The remaining-fragment count travels in a byte, which caps a packet at 255
            // fragments.
            if (NumFragments > byte.MaxValue)
            {
                Owner.NetLog?.WriteLine($"{nameof(SendFragmented)}: {nameof(NumFragments)} > {byte.MaxValue}", ELogType.Error);
                return;
            }

            for (int i = 0; i < NumFragments; i++)
            {
                int CurrChunkSize = Math.Min(InPacket.Payload.Data.Length - i * ChunkSize, ChunkSize);
                byte[] Fragment = new byte[CurrChunkSize];
                Array.Copy(InPacket.Payload.Data, i * ChunkSize, Fragment, 0, CurrChunkSize);
                NetBuffer Buffer = new NetBuffer(Fragment);
                // FragmentsLeft counts down to 0 on the last fragment; each fragment goes through
                // Send so it gets its own consecutive sequence number and the receiver's in-order
                // handling reassembles them.
                NetPacket Packet = new NetPacket(InPacket.ChannelHandle, InPacket.SendType, InPacket.PacketType, Buffer, (byte)(NumFragments - i - 1), 0);
                Send(Packet);
            }
        }

        protected virtual void SendAcks()
        {
            foreach (KeyValuePair<NetChannelHandle, NetChannel> Pair in _Channels)
            {
                NetChannel Channel = Pair.Value;
                while (Channel.Acks.Count > 0)
                {
                    NetBuffer Buffer = new NetBuffer(new byte[0]);
                    // Example: 450 pending acknowledgements go out as packets of 200, 200 and 50.
                    int NumAcks = Math.Min(Channel.Acks.Count, MAX_ACKS);
                    for (int i = 0; i < NumAcks; i++)
                    {
                        Buffer.AppendUInt16(Channel.Acks[i]);
                    }
                    // Sent unreliably, which Send still permits while disconnecting; a lost
                    // acknowledgement is regenerated when the peer resends the packet.
                    Send(new NetPacket(Pair.Key, ENetSendType.Unreliable, EPacketType.Acknowledge, Buffer));
                    if (NumAcks == Channel.Acks.Count)
                    {
                        Channel.Acks.Clear();
                    }
                    else
                    {
                        Channel.Acks.RemoveRange(0, NumAcks);
                    }
                }
            }
        }

        protected virtual void SendPing()
        {
            NetPing Ping = new NetPing(_PingCounter++);
            _SentPings.Add(Ping);

            NetBuffer Buffer = new NetBuffer(BitConverter.GetBytes(Ping.Id));
            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.UnreliableSequenced, EPacketType.Ping, Buffer);
            Send(Packet);
        }

        protected virtual void ResendPackets()
        {
            // While connecting the configured resend time is multiplied by 1000 to compare with
            // elapsed milliseconds; after that the wait follows measured ping with a 500 ms floor.
            float MaxWaitTime = Status == ENetStatus.Connecting ?
                Owner.Config.ConnectingResendTime * 1000 :
                Math.Max(Ping * RESEND_TIME_MULTIPLIER, MAX_RESEND_TIME);

            // Counts every queued reliable packet across all channels, including those skipped
            // once 50 have been resent this tick.
            PacketCongestion = 0;
            int NumResent = 0;
            foreach (KeyValuePair<NetChannelHandle, NetChannel> Pair in _Channels)
            {
                NetChannel Channel = Pair.Value;
                PacketCongestion += Channel.PacketsToSend.Count;
                if (NumResent >= 50)
                {
                    continue;
                }

                List<NetPacket> SentPackets = new List<NetPacket>();
                foreach (NetPacket Packet in Channel.PacketsToSend)
                {
                    // Scanning a channel stops at the first packet still inside its wait time, so
                    // packets behind it wait for a later tick; a packet whose timer never started
                    // is sent at once.
                    if (Packet.TravelTimer.IsRunning && Packet.TravelTimer.Elapsed.TotalMilliseconds < MaxWaitTime)
                    {
                        break;
                    }
                    if (Send(Packet, true))
                    {
                        if (++NumResent >= 50)
                        {
                            break;
                        }
                    }
                    else
                    {
                        SentPackets.Add(Packet);
                    }
                }
            }
        }

        protected virtual void TryParsePacket(NetPacket InPacket)
        {
            if (InPacket == null || InPacket.SendType == ENetSendType.Unknown || InPacket.PacketType == EPacketType.Unknown)
            {
                return;
            }

            NetChannel Channel = GetChannel(InPacket.ChannelHandle);
            if (!IsValidChannelPacket(Channel, InPacket))
            {
                return;
            }

            byte Index = (byte)InPacket.SendType;
            bool bIsReliable = InPacket.SendType == ENetSendType.Reliable || InPacket.SendType == ENetSendType.ReliableSequenced;
            bool bIsSequenced = InPacket.SendType == ENetSendType.UnreliableSequenced || InPacket.SendType == ENetSendType.ReliableSequenced;
            // Unreliable packets skip all sequence handling and are parsed straight away.
            if (InPacket.SendType != ENetSendType.Unreliable)
            {
                ushort RemoteSeq = Channel.RemoteSeqNumbers[Index];
                if (bIsReliable)
                {
                    // Every reliable packet is acknowledged, including duplicates and late ones,
                    // so the peer stops resending even if an earlier acknowledgement was lost.
                    Channel.Acks.Add(InPacket.SeqNumber);
                }

                // Sequenced packets not newer than the last one parsed on this send type are
                // dropped.
                if (bIsSequenced && !Channel.IsMoreRecentSeq(InPacket.SeqNumber, RemoteSeq))
                {
                    return;
                }
                // A ReliableSequenced packet that is not the next number is held once in
                // PacketsToParse until the gap is filled.
                if (InPacket.SendType == ENetSendType.ReliableSequenced && !Channel.IsNextSeq(InPacket.SeqNumber, Index))
                {
                    if (!Channel.PacketsToParse.Any(Stored => Stored.SeqNumber == InPacket.SeqNumber))
                    {
                        Channel.PacketsToParse.Add(InPacket);
                    }
                    return;
                }
            }

            ParsePacket(InPacket, Channel, bIsSequenced);
        }

        protected virtual void ParsePacket(NetPacket InPacket, NetChannel InChannel, bool InIsSequenced)
        {
            byte Index = (byte)InPacket.SendType;
            // Counters and remote sequence numbers are indexed by send type, like the send-side
            // arrays.
            InChannel.ReceivedPackets[Index]++;
            if (InIsSequenced)
            {
                InChannel.RemoteSeqNumbers[Index] = InPacket.SeqNumber;
            }

            // A non-final fragment is stored; more than 255 stored fragments means a broken run,
            // so the store is cleared.
            if (InPacket.FragmentsLeft > 0)
            {
                if (InChannel.FragmentsToParse.Count >= byte.MaxValue)
                {
                    InChannel.FragmentsToParse.Clear();
                }
                InChannel.FragmentsToParse.Add(InPacket);
                return;
            }
            // The final fragment completes the run: all payloads are concatenated in arrival
            // order, which for ReliableSequenced is sequence order, and the result is parsed as
            // one packet.
            if (InChannel.FragmentsToParse.Count > 0)
            {
                NetBuffer Buffer = new NetBuffer(new byte[0]);
                InChannel.FragmentsToParse.Add(InPacket);
                foreach (NetPacket Fragment in InChannel.FragmentsToParse)
                {
                    Buffer.AppendBytes(Fragment.Payload.Data);
                }
                InChannel.FragmentsToParse.Clear();
                InPacket = new NetPacket(InPacket.ChannelHandle, InPacket.SendType, InPacket.PacketType, Buffer, 0, InPacket.SeqNumber);
            }

            if (InPacket.PacketType == EPacketType.Acknowledge)
            {
                ReceivedAcknowledge(InPacket, InChannel);
            }
            else if (InPacket.PacketType == EPacketType.RequestPublicKey)
            {
                ReceivedRequestPublicKey(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.PublicKey)
            {
                ReceivedPublicKey(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.Connect)
            {
                ReceivedConnect(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.ConnectAccept)
            {
                ReceivedConnectAccept(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.Disconnect)
            {
                ReceivedDisconnect(InPacket.Payload);
            }
            else if (InPacket.PacketType == EPacketType.OpenChannel)
            {
                ReceivedOpenChannel(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.CloseChannel)
            {
                ReceivedCloseChannel(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.Ping)
            {
                ReceivedPing(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.Pong)
            {
                ReceivedPong(InPacket);
            }
            else if (InPacket.PacketType == EPacketType.Data)
            {
                ReceivedData(InPacket.Payload, InPacket.ChannelHandle);
            }

            // Parsing a ReliableSequenced packet may make a held packet the next in line, so the
            // store is checked again.
            if (InPacket.SendType == ENetSendType.ReliableSequenced)
            {
                ParseStoredPackets(InChannel);
            }
        }

        protected virtual void ParseStoredPackets(NetChannel InChannel)
        {
            NetPacket ExpectedPacket = null;
            // The ushort cast wraps, so after sequence 65535 the expected number is 0.
            ushort ExpectedSeq = (ushort)(InChannel.RemoteSeqNumbers[(byte)ENetSendType.ReliableSequenced] + 1);
            for (int i = 0; i < InChannel.PacketsToParse.Count; i++)
            {
                NetPacket Packet = InChannel.PacketsToParse[i];
                if (Packet.SeqNumber == ExpectedSeq)
                {
                    InChannel.PacketsToParse.RemoveAt(i);
                    ExpectedPacket = Packet;
                    break;
                }
                else if (!InChannel.IsMoreRecentSeq(Packet.SeqNumber, ExpectedSeq))
                {
                    InChannel.PacketsToParse.RemoveAt(i--);
                }
            }

            if (ExpectedPacket != null)
            {
                // ParsePacket calls back into this method, so a run of held packets is drained one
                // after another.
                ParsePacket(ExpectedPacket, InChannel, true);
            }
        }

        protected virtual void ReceivedAcknowledge(NetPacket InPacket, NetChannel InChannel)
        {
            NetBuffer Buffer = InPacket.Payload;
            if (Buffer == null)
            {
                return;
            }

            // The payload is a list of ushort sequence numbers; a trailing odd byte is ignored.
            while (Buffer.BytesToRead >= sizeof(ushort)) // Sequence Number.
            {
                ushort SeqNumber = Buffer.ReadUInt16();
                for (int i = InChannel.PacketsToSend.Count - 1; i >= 0; i--)
                {
                    NetPacket SentPacket = InChannel.PacketsToSend[i];
                    if (SentPacket.SeqNumber == SeqNumber)
                    {
                        // The acknowledgement of the reply Disconnect completes this side's
                        // graceful disconnect.
                        if (Status == ENetStatus.Disconnecting && SentPacket == _DisconnectPacket)
                        {
                            ReceivedDisconnect(null);
                        }

                        InChannel.PacketsToSend.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        protected virtual void ReceivedRequestPublicKey(NetPacket InPacket)
        {
            // The public key is only created once, during the handshake.
            if (Status != ENetStatus.Connecting || Encryptor.HasKey)
            {
                return;
            }

            NetBuffer Buffer = new NetBuffer(Encryptor.CreatePublicKey());
            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.Reliable, EPacketType.PublicKey, Buffer);
            Send(Packet);
        }

        protected virtual void ReceivedPublicKey(NetPacket InPacket)
        {
            if (!_SentRequestPublicKey || Status != ENetStatus.Connecting || Encryptor.HasKey || InPacket.Payload == null)
            {
                return;
            }

            // Importing the server's public key lets CreateSymmetricKey return the symmetric key
            // in encrypted form for SendConnect.
            Encryptor.ImportPublicKey(InPacket.Payload.Data);
            byte[] EncryptedSymmetricKey = Encryptor.CreateSymmetricKey();
            _SentRequestPublicKey = false;
            SendConnect(EncryptedSymmetricKey);
        }

        protected virtual void ReceivedConnect(NetPacket InPacket)
        {
            // Needs at least a ushort sequence number and two int sizes, and the public key
            // created in ReceivedRequestPublicKey.
            if (Status != ENetStatus.Connecting || InPacket.Payload == null || InPacket.Payload.BytesToRead < sizeof(ushort) + sizeof(int) * 2 || !Encryptor.HasKey)
            {
                return;
            }

            ushort InitSeq = InPacket.Payload.ReadUInt16();
            int EncryptedSymmetricKeyByteSize = InPacket.Payload.ReadInt32();
            int EncryptedSetupBufferByteSize = InPacket.Payload.ReadInt32();
            // Rewinding puts the two size fields back in front, so the blob handed to
            // ImportSymmetricKey includes them along with the bytes they count.
            InPacket.Payload.Position -= sizeof(int) * 2;
            // The sum is done in long so large sizes cannot overflow: sizes 256 and 128 require 8
            // + 256 + 128 = 392 readable bytes.
            if (EncryptedSymmetricKeyByteSize < 0 || EncryptedSetupBufferByteSize < 0 ||
                (long)sizeof(int) * 2 + EncryptedSymmetricKeyByteSize + EncryptedSetupBufferByteSize > InPacket.Payload.BytesToRead)
            {
                return;
            }
            _ConnectionChannel.Initialize(InitSeq);

            byte[] EncryptedSymmetricKey = InPacket.Payload.ReadBytes(sizeof(int) * 2 + EncryptedSymmetricKeyByteSize + EncryptedSetupBufferByteSize);
            Encryptor.ImportSymmetricKey(EncryptedSymmetricKey);
            InPacket.Payload.Cut();

            // The bytes after the key blob are the encrypted setup data, passed to the application
            // as an Approval message; Accept then completes the handshake.
            NetBuffer DecryptedBuffer = new NetBuffer(Encryptor.Decrypt(InPacket.Payload.Data));
            NetMessage Message = new NetMessage()
            {
                Sender = this,
                Type = ENetMessageType.Approval,
                ChannelHandle = ConnectionChannelHandle,
                Buffer = DecryptedBuffer
            };
            Owner.WriteMessage(Message);
        }

        protected virtual void ReceivedConnectAccept(NetPacket InPacket)
        {
            // Accepts only after this side sent Connect and before it is connected, so duplicate
            // accepts are ignored.
            if (!_SentConnect || Status > ENetStatus.Connecting || InPacket.Payload == null || InPacket.Payload.BytesToRead < sizeof(ushort))
            {
                return;
            }

            // Uses the server's first sequence number, completing channel 0 on the client side.
            _ConnectionChannel.Initialize(InPacket.Payload.ReadUInt16());
            Establish();
        }

        protected virtual void ReceivedDisconnect(NetBuffer InBuffer)
        {
            if (Status == ENetStatus.Disconnected)
            {
                return;
            }
            // A peer-initiated disconnect is answered with a Disconnect and this side waits in
            // Disconnecting until that reply is acknowledged or the linger timeout hits.
            if (!_IsForcedDisconnect && Status != ENetStatus.Disconnecting)
            {
                Disconnect(InBuffer, true);
                return;
            }
            
            // A completion without a reason, such as the acknowledgement path, reports a Normal
            // disconnect.
            if (InBuffer == null)
            {
                InBuffer = new NetBuffer(new byte[0]);
                InBuffer.AppendByte((byte)ENetDisconnectType.Normal);
            }
            // Flushing acks first lets the peer's Disconnect be acknowledged so the peer can
            // finish too.
            SendAcks();
            Owner.OnDisconnected(this);
            SetStatus(ENetStatus.Disconnected, InBuffer);
            _SentConnect = false;
        }

        protected virtual void ReceivedOpenChannel(NetPacket InPacket)
        {
            if (InPacket.Payload == null || InPacket.Payload.BytesToRead < sizeof(ushort) * 2)
            {
                return;
            }

            NetChannelHandle ChannelHandle = new NetChannelHandle(InPacket.Payload.ReadUInt16());
            ushort InitSeq = InPacket.Payload.ReadUInt16();
            NetChannel Channel = GetChannel(ChannelHandle);
            // An unknown handle is the peer opening a channel; a known one is the peer's reply to
            // this side's open, which must match the pending entry; either way the channel takes
            // the peer's first sequence number.
            if ((Channel == null && HandleChannelCreation(InPacket, ChannelHandle, ref Channel)) ||
                (Channel != null && HandleChannelConfirmation(InPacket, ChannelHandle)))
            {
                Channel.Initialize(InitSeq);
            }
        }

        protected virtual void ReceivedCloseChannel(NetPacket InPacket)
        {
            if (InPacket.Payload == null || InPacket.Payload.BytesToRead < sizeof(ushort))
            {
                return;
            }

            NetChannelHandle ChannelHandle = new NetChannelHandle(InPacket.Payload.ReadUInt16());
            // Closing an unknown handle does nothing.
            RemoveChannel(ChannelHandle);
        }

        protected virtual void ReceivedPing(NetPacket InPacket)
        {
            if (Status != ENetStatus.Connected || InPacket.Payload.BytesToRead < sizeof(uint))
            {
                return;
            }

            uint Id = InPacket.Payload.ReadUInt32();
            NetBuffer Buffer = new NetBuffer(new byte[0]);
            Buffer.AppendUInt32(Id);
            // Reports milliseconds spent since the ping datagram was read, so the sender can
            // subtract this side's handling time.
            Buffer.AppendSingle((float)InPacket.TravelTimer.Elapsed.TotalMilliseconds);
            // Sent UnreliableSequenced so a stale pong arriving after a newer one is dropped.
            NetPacket Packet = new NetPacket(ConnectionChannelHandle, ENetSendType.UnreliableSequenced, EPacketType.Pong, Buffer);
            Send(Packet);
        }

        protected virtual void ReceivedPong(NetPacket InPacket)
        {
            if (Status != ENetStatus.Connected || InPacket.Payload.BytesToRead < sizeof(uint) + sizeof(float))
            {
                return;
            }

            uint Id = InPacket.Payload.ReadUInt32();
            // Adds this side's own handling time since the pong was read to the peer's reported
            // time.
            float ProcessTime = InPacket.Payload.ReadSingle() + (float)InPacket.TravelTimer.Elapsed.TotalMilliseconds;
            // Any pong proves the link is alive, so the timeout restarts even if the id matches no
            // pending ping.
            _ConnectionTimer = 0;
            for (int i = 0; i < _SentPings.Count; i++)
            {
                NetPing SentPing = _SentPings[i];
                if (SentPing.Id != Id)
                {
                    continue;
                }

                // Example: 120 ms since the ping was sent, 5 ms reported by the peer and 3 ms here
                // give ProcessTime 8 and Ping 112.
                SentPing.Ping = (float)SentPing.TravelTimer.Elapsed.TotalMilliseconds - ProcessTime;
                SentPing.ProcessTime = ProcessTime;
                ProcessPing(SentPing);
                // Pings older than the answered one are discarded as lost along with it.
                _SentPings.RemoveRange(0, i + 1);
                break;
            }
        }

        protected virtual void ReceivedData(NetBuffer InBuffer, NetChannelHandle InHandle)
        {
            // Data is delivered only while connected and only when the payload has unread bytes.
            if (Status != ENetStatus.Connected || InBuffer == null || InBuffer.BytesToRead <= 0)
            {
                return;
            }

            NetMessage Message = new NetMessage()
            {
                Sender = this,
                Type = ENetMessageType.Data,
                ChannelHandle = InHandle,
                Buffer = InBuffer
            };
            Owner.WriteMessage(Message);
        }
    }
}
