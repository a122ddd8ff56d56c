namespace Cuby;


/// <summary>
/// Indexes of Player's [NetMethod]s for NetCall, in the order ReplicationManager numbers them:
/// by class depth, then by name. Subclasses of Player continue from 17 (CreativePlayer).
/// </summary>
public static class ERepCommands {
	public const byte ClientActorPlaySound = 0;
	public const byte ClientChat = 1;
	public const byte ClientChatEncrypted = 2;
	public const byte ClientLocalizedMessage = 3;
	public const byte ClientPossess = 4;
	public const byte ClientSetViewTarget = 5;
	public const byte ServerAdminLogin = 6;
	public const byte ServerAdminLogout = 7;
	public const byte ServerChangeTeam = 8;
	public const byte ServerExecute = 9;
	public const byte ServerJoin = 10;
	public const byte ServerKickVote = 11;
	public const byte ServerMapVote = 12;
	public const byte ServerSay = 13;
	public const byte ServerSpectate = 14;
	public const byte ServerSuicide = 15;
	public const byte ServerTeamSay = 16;
}
