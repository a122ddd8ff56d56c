/*
 * Labels the reason a connection ended, including timeout and linger-timeout cases.
 */
namespace dalbeVia.Net {
	public enum ENetDisconnectType
	{
		None,
		Normal,
		Shutdown,
		Timeout,
		LingerTimeout,
		EOF
	}
}
