/*
 * Represents one team's flag as a mesh component, attached either to a FlagActor on the ground or
 * to the pawn carrying it. It holds its home Flag block and replicates its team index, which
 * clients use to load the team's flag mesh. While a pawn owns it, it follows the pawn's position
 * every tick instead of replicating its own position and rotation. If that pawn is disposed on the
 * server, the flag is dropped through CTF_Game.
 */
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Numerics;

namespace Cuby
{
    public class FlagComponent : MeshComponent
    {
        [NetVariable(SendType = ENetSendType.ReliableSequenced)]
        public byte TeamIndex { get; private set; }

        public Flag OwnerBlock { get; private set; }
        public Pawn OwnerPawn
        {
            get { return Owner as Pawn; }
        }

        /// <summary>
        /// Only a pawn owner triggers a drop; a component owned by a FlagActor disposes without
        /// one.
        /// </summary>
        public override void OwnerDisposing()
        {
            base.OwnerDisposing();

            if(IsServer && OwnerPawn != null)
            {
                (ServerCore.Game as CTF_Game)?.DropFlag(this);
            }
        }

        public override void OnWorldLoaded(World InWorld)
        {
            base.OnWorldLoaded(InWorld);

            UpdateScales();
        }

        public override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            if(OwnerPawn != null)
            {
                ResetInterpolation();
                SetPosition(OwnerActor.Position, true);
            }
        }

        /// <summary>
        /// Position and rotation replicate only while the flag is not carried; a carried flag
        /// follows its pawn through Tick instead.
        /// </summary>
        protected override bool PosRotReplication(NetConnection InReceiver)
        {
            return base.PosRotReplication(InReceiver) && OwnerPawn == null;
        }

        protected override void Created()
        {
            base.Created();

            UpdateScales();

            if (IsClient)
            {
                // This requires a CTF_Team at TeamIndex. Example: the red team's "FlagRed" loads
                // Content/Meshes/FlagRed.mesh.
                CTF_Team team = SharedCore.GameState.TeamList[TeamIndex] as CTF_Team;
                Mesh = SharedCore.World.GetMesh(@"Content/Meshes/" + team.FlagMeshName + ".mesh");
            }
        }

        private FlagComponent()
        {
        }

        /// <summary>
        /// These constructors are private and reached through CreateComponent with the home block,
        /// and optionally a position, as arguments; a null block throws.
        /// </summary>
        private FlagComponent(Flag InOwnerBlock) : this()
        {
            if(InOwnerBlock == null)
            {
                throw new ArgumentNullException(nameof(InOwnerBlock));
            }

            OwnerBlock = InOwnerBlock;
            TeamIndex = InOwnerBlock.TeamIndex;
        }

        private FlagComponent(Flag InOwnerBlock, Vector3 InPosition) : this(InOwnerBlock)
        {
            SetPosition(InPosition, true);
        }

        /// <summary>
        /// Both the component and its mesh are scaled by the world's block size.
        /// </summary>
        private void UpdateScales()
        {
            uint blockSize = SharedCore.World.BlockSize;
            SetScale(blockSize);
            SetMeshScale(blockSize);
        }
    }
}
