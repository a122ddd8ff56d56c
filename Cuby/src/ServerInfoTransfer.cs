/*
 * Pairs a remote endpoint with a stopwatch that starts running as soon as the object is
 * constructed.
 */
using System.Diagnostics;
using System.Net;

namespace Cuby
{
    public class ServerInfoTransfer
    {
        public IPEndPoint EP;
        public Stopwatch PingTimer;

        public ServerInfoTransfer(IPEndPoint InEP)
        {
            EP = InEP;

            PingTimer = new Stopwatch();
            PingTimer.Start();
        }
    }
}
