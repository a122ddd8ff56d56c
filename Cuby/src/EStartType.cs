/*
 * Start modes numbered 0 to 2: Game, ServerWin and ServerConsole.
 */
namespace Cuby;


public enum EStartType: int {
	Game = 0,
	ServerWin = 1,
	ServerConsole = 2
}
