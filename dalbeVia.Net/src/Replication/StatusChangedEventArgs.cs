/*
 * Decodes a status change from the buffer: a new-status byte, a previous-status byte, and a
 * disconnect-reason byte only when the new status is Disconnected. Cut is then called on the
 * buffer. With null data the fields keep their defaults.
 */
using System;

namespace dalbeVia.Net.Replication {
    public class StatusChangedEventArgs : EventArgs {
        public NetConnection Connection;
        public ENetStatus NewStatus;
        public ENetStatus LastStatus;
		public ENetDisconnectType DisconnectType;

        public NetBuffer Data;

        public StatusChangedEventArgs(NetConnection InConnection, NetBuffer InData) {
            Connection = InConnection;
            Data = InData;
                
            if (InData == null)
                return;
                
            NewStatus = (ENetStatus)InData.ReadByte();
            LastStatus = (ENetStatus)InData.ReadByte();

			if (NewStatus == ENetStatus.Disconnected)
            	DisconnectType = (ENetDisconnectType)InData.ReadByte();

			InData.Cut();
        }
    }
}
