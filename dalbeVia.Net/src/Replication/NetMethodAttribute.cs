/*
 * Marks a method as network-callable; it defaults to unreliable sending aimed at clients.
 */
using System;

namespace dalbeVia.Net.Replication {
	[AttributeUsage(AttributeTargets.Method)]
	public class NetMethodAttribute : NetAttribute {
		public ENetSendType SendType = ENetSendType.Unreliable;
		public ENetMode Target = ENetMode.Client;
	}
}
