using System;

namespace dalbeVia.Net.Transfer
{
	/// <summary>
	/// Byte counts give how far it got; Cancelled marks an unfinished transfer.
	/// </summary>
	public class TransferCompletedEventArgs : EventArgs
	{
		public TransferObject Object;
		public NetBuffer RequestBuffer; // Request will be set in SendTo* methods.
		public byte[] Data;
		public bool Cancelled;
		public int BytesTransfered, BytesTotal;
	}
}
