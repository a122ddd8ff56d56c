using System.Diagnostics;

namespace dalbeVia.Net
{
	public class NetPing
	{
		/// <summary>
		/// Когда этот 'пинг' был отправлен.
		/// </summary>
		public Stopwatch TravelTimer;

		/// <summary>
		/// Идентификатор.
		/// </summary>
		public uint Id;

		/// <summary>
		/// Время проверки пинга.
		/// </summary>
		public float Ping;

		/// <summary>
		/// Время вычисления этого 'пинга' удаленной машиной.
		/// </summary>
		public float ProcessTime;

		/// <summary>
		/// Outgoing ping: the timer starts here, so its elapsed time covers the round trip.
		/// </summary>
		public NetPing(uint InID)
		{
			this.Id = InID;
			this.TravelTimer = new Stopwatch();
			this.TravelTimer.Start();
		}

		/// <summary>
		/// Result form: no timer is created, so TravelTimer stays null.
		/// </summary>
		public NetPing(float InPing, float InProcessTime)
		{
			this.Ping = InPing;
			this.ProcessTime = InProcessTime;
		}

	}
}
