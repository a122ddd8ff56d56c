/*
 * Marks a replicated field or property; it is sent reliable-sequenced by default, and RepNotify
 * names an instance method that NetMember binds.
 */
using System;

namespace dalbeVia.Net.Replication {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class NetVariableAttribute : NetAttribute {
		public ENetSendType SendType = ENetSendType.ReliableSequenced;

		public String RepNotify;

		public Boolean OnlyOwner;
		public Boolean OnlyInitial;
	}
}
