namespace dalbeVia.Net
{
	public class NetPeerConfiguration
	{
		/// <summary>
		/// Shared instance with public setters, so a change affects every user of Default.
		/// </summary>
		public static readonly NetPeerConfiguration Default = new NetPeerConfiguration();

		/// <summary>
		/// Determines the time after the last received packet to consider the connection terminated.
		/// Pings is not a packet. Changes the setting after establishing a connection will not affect the current connections.
		/// </summary>
		public float ConnectionTimeout { get; set; }

		/// <summary>
		/// Time between last sent packet and the disconnection.
		/// We need some time to get acknowledgments.
		/// </summary>
		public float LingerTimeout { get; set; }

		/// <summary>
		/// Frequency of auto-send ConnectRequest.
		/// </summary>
		public float ConnectingResendTime { get; set; }

		/// <summary>
		/// How often ping will be sent.
		/// </summary>
		public float PingTime { get; set; }

		/// <summary>
		/// How much pings count will be store to get average value (ping).
		/// </summary>
		public int StoredPings { get; set; }

		/// <summary>
		/// With PingTime 1 and StoredPings 5, the average ping spans five ping intervals.
		/// </summary>
		public NetPeerConfiguration()
		{
			this.ConnectionTimeout = 20f;
			this.LingerTimeout = 3f;
			this.ConnectingResendTime = 1f;
			this.PingTime = 1f;
			this.StoredPings = 5;
		}
	}
}
