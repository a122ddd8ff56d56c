using System;
using System.Net;

namespace dalbeVia.Net.Transfer
{
	/// <summary>
	/// RemoteEP identifies the requester; Type and Size describe the requested transfer.
	/// </summary>
	public class TransferRequestEventArgs : EventArgs
	{
		public ERequestType Type;
		public TransferObject Object;
		public IPEndPoint RemoteEP;
		public NetBuffer RequestBuffer; // Request will be set in SendTo* methods.
		public int Size;
	}
}
