/*
 * Configures the creative game mode: its type properties select the world, game state, player and
 * pawn classes, and spawning reuses a position stored on the player when one exists. Each spawned
 * pawn is handed a BlockLauncher, and the mode's start and end steps do nothing.
 */
using System;
using System.Numerics;

namespace Cuby
{
    public class CreativeGame : GameMode
    {
        #region Properties
        public override Type WorldClass
        {
            get { return typeof(CreativeWorld); }
        }
        public override Type GameStateClass
        {
            get { return typeof(CreativeGameState); }
        }
        public override Type PlayerClass
        {
            get { return typeof(CreativePlayer); }
        }
        public override Type DefaultSpectatorPawnClass
        {
            get { return typeof(SpectatorPawn); }
        }
        public override Type DefaultPawnClass
        {
            get { return typeof(UT_Pawn); }
        }
        #endregion

        #region Fields
        #endregion

        #region ConstructorsAndDestructors
        public CreativeGame() :
            base()
        {
            this.Name = "Creative";
        }
        #endregion

        #region Methods
        protected override void SetSpawn(Player InPlayer, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            CreativePlayer cp = (InPlayer as CreativePlayer);
            // Falls back to the base spawn point when the player is not a CreativePlayer, has no
            // stored spawn, or is spectating; the cast with as turns the first case into a null
            // check instead of an exception.
            if (cp == null || cp.IsSpawnSet == false || cp.PlayerState.IsSpectator == true)
            {
                base.SetSpawn(InPlayer, out OutPosition, out OutRotation);
                return;
            }

            OutPosition = cp.SpawnPosition;
            OutRotation = cp.SpawnRotation;
        }

        protected override void PawnSpawned(Pawn InPawn)
        {
            base.PawnSpawned(InPawn);

            InPawn.GiveItem<BlockLauncher>();
        }

        protected override void StartGame()
        {
        }
        protected override void EndGame()
        {
        }
        #endregion
    }
}
