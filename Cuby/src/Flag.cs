/*
 * Turns a map block into a team's flag base. While HasFlag is true, it keeps a FlagActor showing
 * the flag, and on the server it tracks the pawns touching it. An enemy pawn takes the flag, which
 * clears HasFlag and attaches a FlagComponent to that pawn. A pawn of the block's own team scores
 * any enemy flags it carries here, but only while its own flag is home. Reset puts the flag back,
 * respawns the actor and replays touches from pawns still standing on the block, so a waiting
 * enemy can take the flag at once.
 */
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace Cuby
{
    public class Flag : DataBlock
    {
        /// <summary>
        /// Stored in the map data as one byte by WriteData and ReadData.
        /// </summary>
        [ConfigVariable]
        [Setting(Max = 255)]
        public byte TeamIndex { get; set; }

        public bool HasFlag { get; private set; }

        /// <summary>
        /// Pawns currently in contact; Touch adds them only on the server.
        /// </summary>
        private readonly List<Pawn> _TouchingPawnList;
        private FlagActor _FlagActor;

        public Flag(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
        {
            _TouchingPawnList = new List<Pawn>();
        }

        public override void Setup()
        {
            base.Setup();

            Reset();
        }

        /// <summary>
        /// The saved form is the single TeamIndex byte; ReadData reads it back only for revision 1
        /// and leaves TeamIndex unchanged for any other revision.
        /// </summary>
        public override void WriteData(BinaryWriter InWriter)
        {
            InWriter.Write(TeamIndex);
        }

        public override void ReadData(BinaryReader InReader, uint InRevision)
        {
            if(InRevision == 1)
            {
                ReadRev1(InReader);
            }
        }

        public override bool Touch(Actor InActor, bool InWasTeleported)
        {
            base.Touch(InActor, InWasTeleported);

            if (SharedCore.RepManager.NetMode == ENetMode.Client)
            {
                return true;
            }

            Pawn pawn = InActor as Pawn;
            if (pawn == null)
            {
                return true;
            }

            _TouchingPawnList.Add(pawn);
            OnPawnTouch(pawn);
            return true;
        }

        public override bool UnTouch(Actor InActor, bool InWasTeleported)
        {
            base.UnTouch(InActor, InWasTeleported);

            Pawn pawn = InActor as Pawn;
            if (pawn != null)
            {
                _TouchingPawnList.Remove(pawn);
            }

            return true;
        }

        public void Reset()
        {
            // Setup calls this under every game type, but flag state is only set up under
            // CTF_Game.
            if (ServerCore.Game is CTF_Game == false)
            {
                return;
            }

            HasFlag = true;
            // Disposed pawns are pruned so the touch replay below acts only on pawns that still
            // exist.
            _TouchingPawnList.RemoveAll(X => X.IsDisposed);
            foreach (Pawn pawn in _TouchingPawnList)
            {
                OnPawnTouch(pawn);
            }

            // The replay can call TryTakeFlag, which clears HasFlag, so the base actor is spawned
            // only if the flag is still home afterwards.
            if (HasFlag)
            {
                // Half a block size is added on every axis; with a block size of 16, the offset is
                // (8, 8, 8).
                Vector3 position = SharedCore.World.GetBlockPos(Position).ToSizedVector3() + new Vector3(SharedCore.World.BlockSize / 2f);
                _FlagActor = SharedCore.World.Spawn<FlagActor>(null, this, position);
            }
        }

        private void ReadRev1(BinaryReader InReader)
        {
            TeamIndex = InReader.ReadByte();
        }

        private void OnPawnTouch(Pawn InTouchingPawn)
        {
            PlayerState ps = InTouchingPawn?.PlayerState;

            if (ps == null || ps.IsSpectator)
            {
                return;
            }

            if (ps.TeamIndex == TeamIndex)
            {
                TryScoreFlag(InTouchingPawn);
            }
            else
            {
                TryTakeFlag(InTouchingPawn);
            }
        }

        /// <summary>
        /// Matching components are collected first because ScoreFlag disposes each one, which would
        /// otherwise happen while InPawn.Components is being enumerated. Only flags from other
        /// teams are scored.
        /// </summary>
        private void TryScoreFlag(Pawn InPawn)
        {
            CTF_Game game = ServerCore.Game as CTF_Game;
            if(game == null || HasFlag == false)
            {
                return;
            }

            List<FlagComponent> flagComps = new List<FlagComponent>();
            foreach(NetComponent netComp in InPawn.Components)
            {
                FlagComponent fc = netComp as FlagComponent;
                if(fc != null && fc.OwnerBlock.TeamIndex != TeamIndex)
                {
                    flagComps.Add(fc);
                }
            }

            foreach (FlagComponent fc in flagComps)
            {
                game.ScoreFlag(fc, InPawn.PlayerState);
            }
        }

        private void TryTakeFlag(Pawn InPawn)
        {
            CTF_Game game = ServerCore.Game as CTF_Game;
            if (game == null || HasFlag == false)
            {
                return;
            }

            // HasFlag is cleared before game.TakeFlag so that UpdateFlagStatus marks this team's
            // flag as taken, and the base actor is removed because the flag now travels with the
            // pawn.
            HasFlag = false;
            _FlagActor?.Dispose();

            FlagComponent comp = InPawn.CreateComponent<FlagComponent>(this);
            game.TakeFlag(comp, InPawn.PlayerState);
        }
    }
}
