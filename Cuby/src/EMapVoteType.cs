namespace Cuby;


/// <summary>
/// Values of MapVote.VoteType; any other value votes for the map at MapID.
/// </summary>
public static class EMapVoteType {
	public const byte CreateMap = 1;
}
