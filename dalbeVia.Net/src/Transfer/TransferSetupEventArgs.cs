using System;

namespace dalbeVia.Net.Transfer
{
	/// <summary>
	/// Holds only the object and request; no byte counts exist yet.
	/// </summary>
	public class TransferSetupEventArgs : EventArgs
	{
		public TransferObject Object;
		public NetBuffer RequestBuffer; // Request will be set in SendTo* methods.
	}
}
