/*
 * Carries the connection asking for approval and the buffer it sent to connection-approval
 * handlers.
 */
using System;

namespace dalbeVia.Net.Replication {
    public class ConnectionApprovalEventArgs : EventArgs {
        public NetConnection Connection;
        public NetBuffer Data;

        public ConnectionApprovalEventArgs(NetConnection InConnection, NetBuffer InData) {
            Connection = InConnection;
            Data = InData;
        }
    }
}
