/*
 * Mutator that gives an InstaRifle to each pawn passed to PawnSpawned.
 */
namespace Cuby
{
    public class MutInstagib : Mutator
    {
        public MutInstagib(GameMode InGame) : base(InGame) {}

        public override void PawnSpawned(Pawn InPawn)
        {
            base.PawnSpawned(InPawn);

            InPawn.GiveItem<InstaRifle>();
        }
    }
}
