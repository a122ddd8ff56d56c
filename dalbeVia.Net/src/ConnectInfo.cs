using System;

namespace dalbeVia.Net
{
	
	/// <summary>
	/// Connection packets and the port they are sent to
	/// </summary>
	internal class ConnectInfo
	{
		// buffer containing connection packets
		public NetBuffer Data;

		// server port to connect to
		public UInt16 Port;
	}


}
