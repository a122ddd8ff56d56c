/*
 * Represents a flag lying in the world, either at its base block or where a carrier dropped it;
 * its root component is a FlagComponent tied to the home Flag block. An actor created while the
 * block still has its flag gets HasManualMovement and stays idle. An actor created after a drop
 * counts down FlagResetSeconds on the server and then asks CTF_Game to reset the flag. Touching a
 * dropped flag returns it for the flag's own team or hands it to an enemy, and the actor disposes
 * itself in either case.
 */
using dalbeVia.Core;
using dalbeVia.Net.Replication;
using dalbeVia.OpenGL;
using System.Numerics;

namespace Cuby
{
    public class FlagActor : Actor
    {
        private FlagComponent _FlagComp;

        private float _ResetSecondsRemaining;

        public override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            TickReset(InDeltaTime);
        }

        public override void Touch(Actor InActor)
        {
            Pawn pawn = InActor as Pawn;
            // Flags at their base are ignored here because their block's HasFlag is true; the Flag
            // block's own Touch handles them.
            if (IsServer == false || _FlagComp == null || pawn == null || pawn.PlayerState.IsSpectator || _FlagComp.OwnerBlock.HasFlag)
            {
                return;
            }

            if (pawn.PlayerState.TeamIndex == _FlagComp.OwnerBlock.TeamIndex)
            {
                ReturnFlag(pawn);
            }
            else
            {
                TakeFlag(pawn);
            }

            Dispose();
        }

        /// <summary>
        /// The block's Reset spawns a new actor at the base before this actor is disposed;
        /// CTF_Game.ResetFlags and CTF_Game.ResetFlag both use this.
        /// </summary>
        public void Reset()
        {
            _FlagComp.OwnerBlock.Reset();
            Dispose();
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            NoCollision = false;
        }

        protected override void ServerCreated()
        {
            base.ServerCreated();

            CTF_Game game = ServerCore.Game as CTF_Game;
            if(game != null)
            {
                // The countdown starts from the value at creation time, so a changed
                // FlagResetSeconds only affects later drops.
                _ResetSecondsRemaining = game.FlagResetSeconds;
            }
            
            if(_FlagComp != null)
            {
                // TickReset reads this value to skip the countdown for a flag sitting at its base.
                HasManualMovement = _FlagComp.OwnerBlock.HasFlag;
            }
        }

        protected override SceneComponent CreateRootComponent(object[] InParams)
        {
            return CreateComponent<FlagComponent>(InParams);
        }

        protected override void RootComponentCreated()
        {
            base.RootComponentCreated();

            _FlagComp = RootComponent as FlagComponent;
        }

        private FlagActor()
        {
        }

        private FlagActor(Flag InOwnerBlock, Vector3 InPosition)
        {
        }

        /// <summary>
        /// Example: with FlagResetSeconds at 10 and ticks of about 1/60 second, the timer reaches
        /// zero after about 600 ticks, and CTF_Game.ResetFlag then disposes this actor.
        /// </summary>
        private void TickReset(float InDeltaTime)
        {
            if(IsServer == false || HasManualMovement)
            {
                return;
            }

            _ResetSecondsRemaining -= InDeltaTime;
            if (_ResetSecondsRemaining <= 0)
            {
                ResetFlag();
            }
        }

        private void ResetFlag()
        {
            (ServerCore.Game as CTF_Game)?.ResetFlag(_FlagComp);
        }

        private void ReturnFlag(Pawn InPawn)
        {
            (ServerCore.Game as CTF_Game)?.ReturnFlag(_FlagComp, InPawn.PlayerState);
        }

        /// <summary>
        /// game.TakeFlag runs with this actor's component while the home block's HasFlag is still
        /// false, so the team stays marked as taken. The pawn then gets a new component for the
        /// same block, and Touch disposes this actor afterwards.
        /// </summary>
        private void TakeFlag(Pawn InPawn)
        {
            CTF_Game game = ServerCore.Game as CTF_Game;
            if(game == null)
            {
                return;
            }

            game.TakeFlag(_FlagComp, InPawn.PlayerState);
            InPawn.CreateComponent<FlagComponent>(_FlagComp.OwnerBlock);
        }
    }
}
