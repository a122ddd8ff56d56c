/*
 * Kinds of network message handed to a consumer, such as data.
 */
namespace dalbeVia.Net {
	public enum ENetMessageType
	{
		StatusChanged,
		Approval,
		Data,
	}
}
