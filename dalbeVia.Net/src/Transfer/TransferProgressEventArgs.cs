using System;

namespace dalbeVia.Net.Transfer
{
	/// <summary>
	/// Progress is BytesTransfered / BytesTotal, e.g. 512 of 2048 is 25%.
	/// </summary>
	public class TransferProgressEventArgs : EventArgs
	{
		public TransferObject Object;
		public NetBuffer RequestBuffer; // Request will be set in SendTo* methods.
		public int BytesTransfered, BytesTotal;
	}
}
