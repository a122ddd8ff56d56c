/*
 * Packet kinds in a transfer exchange: request, response and Fin.
 */
namespace dalbeVia.Net.Transfer {
	enum ETransferPacketType
	{
		Request,
		Response,
		Fin,
	}
}
