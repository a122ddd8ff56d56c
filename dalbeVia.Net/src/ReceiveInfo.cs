using System;
using System.Net;
using System.Diagnostics;
using System.Net.Sockets;

namespace dalbeVia.Net
{
	
	/// <summary>
	/// State for receiving data on a socket
	/// </summary>
	public class ReceiveInfo
	{
		// socket that data was received on
		public Socket Socket;
		
		// remote that we're receiving from
		public EndPoint RemoteEP;

		// stopwatch for tracking read speed
		public Stopwatch ReadTimer;

		// buffer bytes will be read into
		public byte[] Buffer;

		// number of bytes currently in the buffer
		public int NumBytes;

		// constructor for initialization
		public ReceiveInfo(Socket InSocket)
		{
			Socket		= InSocket;
			RemoteEP	= new IPEndPoint(IPAddress.Any, 0);
			ReadTimer	= new Stopwatch();
			// 508 bytes is the largest payload a single receive can hold; a datagram longer than
			// this will not fit in one read.
			Buffer		= new byte[NetConnection.BUFFER_SIZE];
		}
	}

}
