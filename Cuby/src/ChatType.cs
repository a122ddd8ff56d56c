namespace Cuby;


/// <summary>
/// Values of Chat.Type as Player.ClientChat sets them: a system line, the local player's own
/// line, another player's line.
/// </summary>
public static class ChatType {
	public const byte Server = 0;
	public const byte All = 1;
	public const byte Team = 2;
}
