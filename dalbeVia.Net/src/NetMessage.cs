/*
 * Carries one event from a connection to the application: its kind, origin channel and payload.
 */
using System;

namespace dalbeVia.Net
{
    public class NetMessage
    {
        public NetConnection Sender { get; set; }
        public ENetMessageType Type { get; set; }
        public NetChannelHandle ChannelHandle { get; set; }
        public NetBuffer Buffer { get; set; }
    }
}
