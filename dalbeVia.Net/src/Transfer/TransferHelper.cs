/*
 * Moves a byte payload between two peers over a dedicated TCP connection, with a request/response
 * handshake before any data flows. The public download and upload calls resolve the host if
 * needed, then run AsyncDoRequest on a task; it connects, sends the request and reads framed
 * packets. The listening side accepts clients in AsyncAccept and runs AsyncDoResponse for each.
 * ParsePacket hands requests to HandleRequest and responses to HandleResponse, and both end in
 * PerformTransfer, which receives or sends the raw payload and exchanges a Fin packet. Active
 * transfers live in _Transfers under _Sync, and CompleteTransfer removes each one and raises
 * Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using dalbeVia.Core;

namespace dalbeVia.Net.Transfer {
	public sealed class TransferHelper {
		/// <summary>
		/// Milliseconds that ConnectAsync is waited before the attempt is given up and later
		/// reported as not successful.
		/// </summary>
		private const Int32 CONNECTION_TIMEOUT = 1000;
		/// <summary>
		/// Receive and send timeouts, in milliseconds, set on every TcpClient the helper creates or
		/// accepts.
		/// </summary>
		private const Int32 RECEIVE_TIMEOUT = 5000;
		private const Int32 SEND_TIMEOUT = 5000;
		private const Int32 RECEIVE_BUFFER_SIZE = 4096;
		/// <summary>
		/// Upper bound on one stream write in SendData; 150000 bytes go out as 65536, 65536 and
		/// 18928.
		/// </summary>
		private const Int32 SEND_BUFFER_SIZE = 65536;

		private readonly Object _Sync;
		/// <summary>
		/// Transfers in progress, guarded by _Sync; membership decides whether CancelAsync,
		/// HandleResponse and CompleteTransfer act on an object.
		/// </summary>
		private readonly List<TransferObject> _Transfers;

		/// <summary>
		/// Captured on the constructing thread; when non-null, all four events are posted to it,
		/// otherwise they run on the worker thread.
		/// </summary>
		private readonly SynchronizationContext _Context;

		private TcpListener _Server;

		public Log NetLog { get; set; }

		public Boolean IsListening => _Server != null;

		/// <summary>
		/// The Request and Setup handlers gate worker threads: the worker blocks until
		/// AcceptTransfer/DenyTransfer or StartTransfer is called for the object.
		/// </summary>
		public event EventHandler<TransferRequestEventArgs> Request;
		public event EventHandler<TransferSetupEventArgs> Setup;
		public event EventHandler<TransferProgressEventArgs> Progress;
		public event EventHandler<TransferCompletedEventArgs> Completed;

		public TransferHelper() {
			_Transfers = new List<TransferObject>();

			_Context = SynchronizationContext.Current;
			_Sync = new Object();
		}

		public TransferObject DownloadDataAsync(NetBuffer InRequestBuffer, String InHostName, UInt16 InPort) {
			if (InRequestBuffer == null)
				throw new ArgumentNullException(nameof(InRequestBuffer));

			// The address is a placeholder that AsyncGetHostAddresses replaces while keeping this
			// port.
			TransferObject Object = new TransferObject(ERequestType.Download, new IPEndPoint(0, InPort), InRequestBuffer, 0);
			Dns.BeginGetHostAddresses(InHostName, AsyncGetHostAddresses, Object);

			return Object;
		}

		public TransferObject DownloadDataAsync(NetBuffer InRequestBuffer, IPEndPoint InRemoteEP) {
			if (InRequestBuffer == null)
				throw new ArgumentNullException(nameof(InRequestBuffer));

			TransferObject Object = new TransferObject(ERequestType.Download, InRemoteEP, InRequestBuffer, 0);
			// Returns at once; the object is the handle for CancelAsync and for matching events to
			// this transfer.
			Task.Factory.StartNew(() => AsyncDoRequest(Object));

			return Object;
		}

		public TransferObject UploadDataAsync(NetBuffer InRequestBuffer, String InHostName, UInt16 InPort, Int32 InSize) {
			if (InRequestBuffer == null)
				throw new ArgumentNullException(nameof(InRequestBuffer));

			// InSize is the payload length announced to the peer in the request.
			TransferObject Object = new TransferObject(ERequestType.Upload, new IPEndPoint(0, InPort), InRequestBuffer, InSize);
			Dns.BeginGetHostAddresses(InHostName, AsyncGetHostAddresses, Object);

			return Object;
		}

		public TransferObject UploadDataAsync(NetBuffer InRequestBuffer, IPEndPoint InRemoteEP, Int32 InSize) {
			if (InRequestBuffer == null)
				throw new ArgumentNullException(nameof(InRequestBuffer));

			TransferObject Object = new TransferObject(ERequestType.Upload, InRemoteEP, InRequestBuffer, InSize);
			Task.Factory.StartNew(() => AsyncDoRequest(Object));

			return Object;
		}

		/// <summary>
		/// Throws if already listening; it accepts on all local addresses and starts the accept
		/// loop in AsyncAccept.
		/// </summary>
		public void StartListen(UInt16 InPort) {
			if (_Server != null)
				throw new InvalidOperationException();

			IPEndPoint LocalEP = new IPEndPoint(IPAddress.Any, InPort);

			_Server = new TcpListener(LocalEP);
			_Server.Start();
			_Server.BeginAcceptTcpClient(AsyncAccept, _Server);
		}

		/// <summary>
		/// Every listed transfer, client-initiated ones included, is shut down and removed, so
		/// CompleteTransfer later finds no entry and raises no Completed for them.
		/// </summary>
		public void StopListen() {
			if (_Server == null)
				throw new InvalidOperationException();

			_Server.Stop();
			_Server = null;

			lock (_Sync) {
				while (_Transfers.Count > 0) {
					ShutdownClient(_Transfers[0].Client);
					_Transfers.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Closing the client makes the worker's blocked read or write fail; its catch and finally
		/// then call CompleteTransfer, which normally reports Cancelled because Success was never
		/// set. Objects not in the list are ignored.
		/// </summary>
		public void CancelAsync(TransferObject InObject) {
			lock (_Sync) {
				Int32 Index = _Transfers.IndexOf(InObject);

				if (Index != -1)
					_Transfers[Index].Client.Close();
			}
		}

		/// <summary>
		/// CancelAsync re-enters the same lock on this thread, which Monitor allows; it only closes
		/// clients, so the list is not changed during the loop.
		/// </summary>
		public void CancelAll() {
			lock (_Sync) {
				foreach (TransferObject Object in _Transfers)
					CancelAsync(Object);
			}
		}

		/// <summary>
		/// Meant for a Request handler; it releases the worker blocked in HandleRequest.
		/// </summary>
		public void AcceptTransfer(TransferObject InObject) {
			InObject.ResponseType = EResponseType.Accept;
			InObject.ResponseEvent.Set();
		}

		public void DenyTransfer(TransferObject InObject) {
			InObject.ResponseType = EResponseType.Deny;
			InObject.ResponseEvent.Set();
		}

		/// <summary>
		/// Valid only for an accepted upload after the response is known and before data is set. A
		/// null InData still releases the worker, and SendData then sends nothing.
		/// </summary>
		public void StartTransfer(TransferObject InObject, Byte[] InData) {
			if (!InObject.ResponseEvent.IsSet || InObject.Data != null || InObject.RequestType != ERequestType.Upload || InObject.ResponseType != EResponseType.Accept) 
				throw new InvalidOperationException();

			if (InData != null) {
				InObject.Data = InData;
				InObject.BytesTotal = InData.Length;
			}

			InObject.TransferEvent.Set();
		}

		#region Async
		/// <summary>
		/// Private overloads used after DNS resolution; both start the same request routine.
		/// </summary>
		private void DownloadDataAsync(TransferObject InObject) {
			Task.Factory.StartNew(() => AsyncDoRequest(InObject));
		}

		private void UploadDataAsync(TransferObject InObject) {
			Task.Factory.StartNew(() => AsyncDoRequest(InObject));
		}

		/// <summary>
		/// A DNS failure or an empty result raises a Cancelled completion directly, since this
		/// object was never added to _Transfers.
		/// </summary>
		private void AsyncGetHostAddresses(IAsyncResult InResult) {
			TransferObject Object = InResult.AsyncState as TransferObject;

			if (Object == null)
				return;

			IPAddress[] Addresses = null;

			try {
				Addresses = Dns.EndGetHostAddresses(InResult);
			}
			catch (Exception Exception) {
				NetLog?.WriteLine(Exception.Message + "(DNS)", ELogType.Error);
			}

			if (Addresses != null && Addresses.Length > 0) {
				// Prefers the first IPv4 address and falls back to the first address of any
				// family.
				Object.RemoteEP = new IPEndPoint(Addresses.FirstOrDefault(InAddress => InAddress.AddressFamily == AddressFamily.InterNetwork) ?? Addresses[0], Object.RemoteEP.Port);

				if (Object.RequestType == ERequestType.Download)
					DownloadDataAsync(Object);
				else if (Object.RequestType == ERequestType.Upload)
					UploadDataAsync(Object);
			}
			else {
				OnCompleted(new TransferCompletedEventArgs {
					Object = Object,
					RequestBuffer = Object.RequestBuffer,
					Data = null,
					Cancelled = true,
					BytesTransfered = Object.BytesTransfered,
					BytesTotal = Object.BytesTotal
				});
			}
		}

		/// <summary>
		/// Each accepted client gets its own server-side TransferObject and task, and the accept is
		/// re-armed at once. ObjectDisposedException ends the loop; after a SocketException it
		/// re-arms again, and if that re-arm fails the loop ends.
		/// </summary>
		private void AsyncAccept(IAsyncResult InResult) {
			TransferObject Object;
			TcpListener Server = InResult.AsyncState as TcpListener;

			if (Server == null)
				return;

			try {
				Object = new TransferObject();
				Object.Client = Server.EndAcceptTcpClient(InResult);
				Object.Client.SendTimeout = SEND_TIMEOUT;
				Object.Client.ReceiveTimeout = RECEIVE_TIMEOUT;
				Object.IsServerObject = true;

				Task.Factory.StartNew(() => AsyncDoResponse(Object));
				Server.BeginAcceptTcpClient(AsyncAccept, Server);
			}
			catch (ObjectDisposedException) { }
			catch (SocketException) {
				try {
					Server.BeginAcceptTcpClient(AsyncAccept, Server);
				}
				catch (InvalidOperationException) { }
				catch (SocketException) { }
			}
		}

		/// <summary>
		/// The object is added before connecting so CancelAsync can reach it. Connect failures
		/// arrive wrapped in AggregateException from Wait, and a timeout skips the exchange. The
		/// finally runs after each catch's return, so CompleteTransfer is always attempted.
		/// </summary>
		private void AsyncDoRequest(TransferObject InObject) {
			try {
				lock (_Sync)
					_Transfers.Add(InObject);

				InObject.Client = new TcpClient {
					SendTimeout = SEND_TIMEOUT,
					ReceiveTimeout = RECEIVE_TIMEOUT
				};

				if (InObject.Client.ConnectAsync(InObject.RemoteEP.Address, InObject.RemoteEP.Port).Wait(CONNECTION_TIMEOUT)) {
					SendRequest(InObject);
					ReceivePackets(InObject);
				}
			}
			catch (ObjectDisposedException) { return; }
			catch (AggregateException) {
				InObject.Client.Close();
				return;
			}
			catch (System.IO.IOException) {
				InObject.Client.Close();
				return;
			}
			catch (SocketException) {
				InObject.Client.Close();
				return;
			}
			finally {
				CompleteTransfer(InObject);
			}
		}

		/// <summary>
		/// The server-side exchange runs entirely inside ReceivePackets through ParsePacket and
		/// HandleRequest. The object joins _Transfers only in HandleRequest, so a connection that
		/// never sends a valid request raises no Completed.
		/// </summary>
		private void AsyncDoResponse(TransferObject InObject) {
			try {
				ReceivePackets(InObject);
			}
			catch (ObjectDisposedException) { return; }
			catch (System.IO.IOException) {
				InObject.Client.Close();
				return;
			}
			catch (SocketException) {
				InObject.Client.Close();
				return;
			}
			finally {
				CompleteTransfer(InObject);
			}
		}
		#endregion

		private void HandleRequest(TransferObject InObject) {
			// Built before the type flip below, so handlers see the peer's requested type; Size is
			// the upload length the peer announced, or 0 for a download.
			TransferRequestEventArgs Args = new TransferRequestEventArgs {
				Type = InObject.RequestType,
				Object = InObject,
				RemoteEP = InObject.RemoteEP,
				RequestBuffer = InObject.RequestBuffer,
				Size = InObject.BytesTotal
			};

			lock (_Sync)
				_Transfers.Add(InObject);

			// Turns a zero request type into 1 and any nonzero type into 0, so PerformTransfer
			// takes the opposite branch from the peer; a peer's download is served through the
			// sending path.
			InObject.RequestType = (ERequestType)Convert.ToByte(!Convert.ToBoolean(InObject.RequestType));

			OnRequest(Args);
			// Blocks with no timeout until AcceptTransfer or DenyTransfer is called, so a Request
			// handler that does neither stalls this connection's worker.
			InObject.ResponseEvent.Wait();

			PerformTransfer(InObject, true);
		}

		/// <summary>
		/// Client side: a transfer already completed or cancelled is ignored. For an upload,
		/// ResponseEvent is set here so StartTransfer's precondition holds once Setup fires.
		/// </summary>
		private void HandleResponse(TransferObject InObject) {
			lock (_Sync) {
				if (_Transfers.IndexOf(InObject) == -1)
					return;
			}

			if (InObject.RequestType == ERequestType.Upload)
				InObject.ResponseEvent.Set();

			PerformTransfer(InObject, false);
		}

		/// <summary>
		/// Receives when the local role is Download and sends when it is Upload; InShouldRespond is
		/// true only on the server, which sends the Response packet here.
		/// </summary>
		private void PerformTransfer(TransferObject InObject, Boolean InShouldRespond) {
			if (InObject.RequestType == ERequestType.Download) {
				if (InShouldRespond)
					SendResponse(InObject);

				// BytesTotal here is the announced size, read from the request on the server or
				// from the response on the client.
				if (InObject.ResponseType == EResponseType.Accept) {
					InObject.Data = new Byte[InObject.BytesTotal];
					ReceiveData(InObject);
				}

				// The receiver reports how many bytes it got and half-closes; the sender's
				// trailing ReceivePackets sees this Fin and half-closes too.
				SendFin(InObject);
				InObject.Client.Client.Shutdown(SocketShutdown.Send);
			}
			else if (InObject.RequestType == ERequestType.Upload) {
				TransferSetupEventArgs Args = new TransferSetupEventArgs {
					Object = InObject,
					RequestBuffer = InObject.RequestBuffer
				};

				// The sender waits with no timeout for StartTransfer, so on the server the
				// response that follows carries the BytesTotal set there.
				if (InObject.ResponseType == EResponseType.Accept) {
					OnSetup(Args);
					InObject.TransferEvent.Wait();
				}

				if (InShouldRespond)
					SendResponse(InObject);

				if (InObject.ResponseType == EResponseType.Accept)
					SendData(InObject);

				// Waits for the receiver's Fin and the end of the stream before finishing.
				ReceivePackets(InObject);
			}

			// Example: accepted with 150000 of 150000 bytes counted gives true; a deny or a short
			// count gives false, and Completed then reports Cancelled.
			InObject.Success = InObject.ResponseType == EResponseType.Accept && InObject.BytesTransfered == InObject.BytesTotal;
			ShutdownClient(InObject.Client);
		}

		/// <summary>
		/// Removing under the lock before raising makes Completed fire at most once per listed
		/// object; objects absent from the list raise nothing. Data is handed out only for
		/// downloads.
		/// </summary>
		private void CompleteTransfer(TransferObject InObject) {
			if (InObject == null)
				return;

			TransferCompletedEventArgs Args;

			lock (_Sync) {
				Int32 Index = _Transfers.IndexOf(InObject);

				if (Index == -1)
					return;

				_Transfers.RemoveAt(Index);
			}

			Args = new TransferCompletedEventArgs {
				Object = InObject,
				RequestBuffer = InObject.RequestBuffer,
				Data = InObject.RequestType == ERequestType.Download ? InObject.Data : null,
				Cancelled = !InObject.Success,
				BytesTransfered = InObject.BytesTransfered,
				BytesTotal = InObject.BytesTotal
			};

			OnCompleted(Args);
		}

		/// <summary>
		/// Half-closes the send side, then reads and discards until Read returns 0 at the peer's
		/// close, giving the peer a graceful end; the client is closed in every case.
		/// </summary>
		private void ShutdownClient(TcpClient InClient) {
			try {
				Byte[] Buffer = new Byte[RECEIVE_BUFFER_SIZE];
				NetworkStream Stream = InClient.GetStream();
				
				InClient.Client.Shutdown(SocketShutdown.Send);

				while ((Stream.Read(Buffer, 0, Buffer.Length)) > 0) ;
			}
			catch (InvalidOperationException) { return; }
			catch (SocketException) { return; }
			finally {
				InClient.Close();
			}
		}

		#region Send
		/// <summary>
		/// Frame: UInt16 total length including itself, packet type byte, request type byte, UInt32
		/// request length, request bytes, and for uploads an Int32 size. Example: a 10-byte request
		/// gives length 18 for a download or 22 for an upload.
		/// </summary>
		private void SendRequest(TransferObject InObject) {
			NetBuffer Buffer = new NetBuffer();
			UInt16 Length = (UInt16)(8 + InObject.RequestBuffer.Data.Length);

			if (InObject.RequestType == ERequestType.Upload)
				Length += sizeof(Int32);

			Buffer.AppendUInt16(Length);
			Buffer.AppendByte((Byte)ETransferPacketType.Request);
			Buffer.AppendByte((Byte)InObject.RequestType);
			Buffer.AppendUInt32((UInt32)InObject.RequestBuffer.Data.Length);
			Buffer.AppendBytes(InObject.RequestBuffer.Data);

			if (InObject.RequestType == ERequestType.Upload)
				Buffer.AppendInt32(InObject.BytesTotal);

			InObject.Client.GetStream().Write(Buffer.Data, 0, Buffer.Data.Length);
		}

		/// <summary>
		/// Frame: length, packet type and response type, plus the Int32 payload size only when this
		/// side accepts as the sender, giving 4 or 8 bytes.
		/// </summary>
		private void SendResponse(TransferObject InObject) {
			NetBuffer Buffer = new NetBuffer();
			UInt16 Length = 4;
			Boolean IsUpload = InObject.RequestType == ERequestType.Upload && InObject.ResponseType == EResponseType.Accept;

			if (IsUpload)
				Length += sizeof(Int32);

			Buffer.AppendUInt16(Length);
			Buffer.AppendByte((Byte)ETransferPacketType.Response);
			Buffer.AppendByte((Byte)InObject.ResponseType);

			if (IsUpload)
				Buffer.AppendInt32(InObject.BytesTotal);

			InObject.Client.GetStream().Write(Buffer.Data, 0, Buffer.Data.Length);
		}

		/// <summary>
		/// Seven bytes: the 2-byte length, the type byte and the Int32 count of bytes received.
		/// </summary>
		private void SendFin(TransferObject InObject) {
			NetBuffer Buffer = new NetBuffer();
			UInt16 Length = 7;

			Buffer.AppendUInt16(Length);
			Buffer.AppendByte((Byte)ETransferPacketType.Fin);
			Buffer.AppendInt32(InObject.BytesTransfered);

			InObject.Client.GetStream().Write(Buffer.Data, 0, Buffer.Data.Length);
		}

		/// <summary>
		/// Writes the payload in chunks of at most SEND_BUFFER_SIZE and raises Progress after each
		/// one, including the last.
		/// </summary>
		private void SendData(TransferObject InObject) {
			if (InObject.Data == null || InObject.BytesTotal == 0)
				return;
				
			NetworkStream Stream = InObject.Client.GetStream();
			Int32 Remainder;

			while ((Remainder = InObject.BytesTotal - InObject.BytesTransfered) > 0) {
				Int32 Size = Remainder >= SEND_BUFFER_SIZE ? SEND_BUFFER_SIZE : Remainder;

				Stream.Write(InObject.Data, InObject.BytesTransfered, Size);
				InObject.BytesTransfered += Size;

				TransferProgressEventArgs Args = new TransferProgressEventArgs {
					Object = InObject,
					RequestBuffer = InObject.RequestBuffer,
					BytesTransfered = InObject.BytesTransfered,
					BytesTotal = InObject.BytesTotal
				};
					
				OnProgress(Args);
			}
		}
		#endregion

		#region Receive
		/// <summary>
		/// Requests are acted on only by server objects and responses only by client objects; a
		/// negative announced size closes the connection instead of going on to allocate.
		/// </summary>
		private void ParsePacket(TransferObject InObject, NetBuffer InPacketBuffer) {
			ETransferPacketType Type = (ETransferPacketType)InPacketBuffer.ReadByte();

			if (Type == ETransferPacketType.Request && InObject.IsServerObject) {
				InObject.RequestType = (ERequestType)InPacketBuffer.ReadByte();
				InObject.RemoteEP = InObject.Client.Client.RemoteEndPoint as IPEndPoint;
				UInt32 RequestSize = InPacketBuffer.ReadUInt32();
				InObject.RequestBuffer = new NetBuffer(InPacketBuffer.ReadBytes((Int32)RequestSize));

				if (InObject.RequestType == ERequestType.Upload)
					InObject.BytesTotal = InPacketBuffer.ReadInt32();

				if (InObject.BytesTotal < 0) {
					InObject.Client.Close();
					return;
				}

				HandleRequest(InObject);
			}
			else if (Type == ETransferPacketType.Response && !InObject.IsServerObject) {
				InObject.ResponseType = (EResponseType)InPacketBuffer.ReadByte();

				if (InObject.ResponseType == EResponseType.Accept && InObject.RequestType == ERequestType.Download)
					InObject.BytesTotal = InPacketBuffer.ReadInt32();

				if (InObject.BytesTotal < 0) {
					InObject.Client.Close();
					return;
				}

				HandleResponse(InObject);
			}
			else if (Type == ETransferPacketType.Fin) {
				InObject.Client.Client.Shutdown(SocketShutdown.Send);
			}
		}

		/// <summary>
		/// Accumulates reads in DataBuffer; once the length prefix and that many bytes are present,
		/// it extracts one packet after the prefix and parses it. Example: a prefix of 18 waits for
		/// 18 buffered bytes and yields a 16-byte packet. Parsing can run the whole transfer before
		/// control returns here.
		/// </summary>
		private void ReceivePackets(TransferObject InObject) {
			Byte[] Buffer = new Byte[RECEIVE_BUFFER_SIZE];
			NetworkStream Stream = InObject.Client.GetStream();
			Int32 Count;

			while ((Count = Stream.Read(Buffer, 0, Buffer.Length)) > 0) {
				Byte[] DataBuffer = new Byte[Count];

				System.Array.Copy(Buffer, 0, DataBuffer, 0, Count);
				InObject.DataBuffer.AppendBytes(DataBuffer);

				if (InObject.DataBuffer.Data.Length >= 2) {
					UInt16 PacketLength = InObject.DataBuffer.PeekUInt16();

					if (InObject.DataBuffer.Data.Length >= PacketLength) {
						InObject.DataBuffer.Position = sizeof(UInt16);

						NetBuffer PacketBuffer = new NetBuffer(InObject.DataBuffer.ReadBytes(PacketLength - sizeof(UInt16)));
						InObject.DataBuffer.Cut();

						ParsePacket(InObject, PacketBuffer);
					}
				}
			}
		}

		/// <summary>
		/// Bytes that arrived along with the response are still in DataBuffer and are taken as the
		/// start of the payload when they fit within BytesTotal. Reading then continues until
		/// BytesTotal is reached or the stream ends.
		/// </summary>
		private void ReceiveData(TransferObject InObject) {
			Byte[] PackBuffer = InObject.DataBuffer.Data;

			if (PackBuffer.Length > 0 && PackBuffer.Length <= InObject.BytesTotal) {
				System.Array.Copy(PackBuffer, 0, InObject.Data, 0, PackBuffer.Length);

				InObject.BytesTransfered = PackBuffer.Length;
				InObject.DataBuffer.Clear();
			}

			if (InObject.BytesTransfered < InObject.BytesTotal) {
				NetworkStream Stream = InObject.Client.GetStream();
				Byte[] Buffer = new Byte[RECEIVE_BUFFER_SIZE];
				Int32 Count;

				while ((Count = Stream.Read(Buffer, 0, Buffer.Length)) > 0) {
					Int32 Remainder = InObject.BytesTotal - InObject.BytesTransfered;
					// Bytes past BytesTotal are dropped: with 100 bytes left and 4096 read, 100
					// are copied. The final read raises no Progress.
					Int32 Size = Remainder >= Count ? Count : Remainder;

					System.Array.Copy(Buffer, 0, InObject.Data, InObject.BytesTransfered, Size);
					InObject.BytesTransfered += Size;

					if (InObject.BytesTransfered == InObject.BytesTotal)
						break;

					TransferProgressEventArgs Args = new TransferProgressEventArgs {
						Object = InObject,
						RequestBuffer = InObject.RequestBuffer,
						BytesTransfered = InObject.BytesTransfered,
						BytesTotal = InObject.BytesTotal
					};
					
					OnProgress(Args);
				}
			}
		}
		#endregion

		#region Event Context
		/// <summary>
		/// With a context, Post queues the handler and returns at once, so the worker goes on, or
		/// blocks on its gate, without waiting for the handler.
		/// </summary>
		private void OnRequest(TransferRequestEventArgs InArgs) {
			if (_Context == null)
				Request?.Invoke(this, InArgs);
			else
				_Context.Post((O) => Request?.Invoke(this, InArgs), null);
		}

		private void OnSetup(TransferSetupEventArgs InArgs) {
			if (_Context == null)
				Setup?.Invoke(this, InArgs);
			else
				_Context.Post((O) => Setup?.Invoke(this, InArgs), null);
		}

		private void OnProgress(TransferProgressEventArgs InArgs) {
			if (_Context == null)
				Progress?.Invoke(this, InArgs);
			else
				_Context.Post((O) => Progress?.Invoke(this, InArgs), null);
		}

		private void OnCompleted(TransferCompletedEventArgs InArgs) {
			if (_Context == null)
				Completed?.Invoke(this, InArgs);
			else
				_Context.Post((O) => Completed?.Invoke(this, InArgs), null);
		}
		#endregion
	}

	/// <summary>
	/// Per-transfer state shared by the worker thread and the caller's Accept/Deny/StartTransfer
	/// calls. ResponseEvent gates the response decision and TransferEvent holds the sender until
	/// its data is supplied; neither is ever reset, so each object serves one transfer.
	/// </summary>
	public class TransferObject {
		internal ERequestType RequestType;
		internal EResponseType ResponseType;
		internal IPEndPoint RemoteEP;
		internal NetBuffer RequestBuffer;
		/// <summary>
		/// Payload bytes counted so far; compared with BytesTotal to set Success.
		/// </summary>
		internal Int32 BytesTransfered;
		internal Int32 BytesTotal;
		internal Boolean Success;
		internal Boolean IsServerObject;
		internal TcpClient Client;
		/// <summary>
		/// Gathers raw reads until a full packet is framed; bytes left over after the response
		/// packet are treated as the start of the payload.
		/// </summary>
		internal NetBuffer DataBuffer;
		internal Byte[] Data;
		internal ManualResetEventSlim ResponseEvent;
		internal ManualResetEventSlim TransferEvent;

		internal TransferObject() {
			ResponseEvent = new ManualResetEventSlim();
			TransferEvent = new ManualResetEventSlim();
			DataBuffer = new NetBuffer();
		}

		internal TransferObject(ERequestType InType, IPEndPoint InRemoteEP, NetBuffer InRequestBuffer, Int32 InSize) : this() {
			RequestType = InType;
			RemoteEP = InRemoteEP;
			RequestBuffer = InRequestBuffer;
			BytesTotal = InSize;
		}
	}
}
