/*
 * Two client kinds for the master connection: GameClient (0) and GameServer (1).
 */
namespace Cuby;


public enum EMasterClientType: int {
	GameClient = 0,
	GameServer = 1
}
