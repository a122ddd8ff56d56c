/*
 * Answer to a transfer request: accept or deny.
 */
namespace dalbeVia.Net.Transfer {
	public enum EResponseType {
		Accept,
		Deny,
	}
}
