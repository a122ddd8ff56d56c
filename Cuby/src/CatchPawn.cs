/*
 * Pawn used by catchers: on the server it checks each tick for runner pawns whose hit boxes
 * overlap its own and reports them to CatchGame.RunnerCaught. It also has 100 health and no
 * shield, ignores fall damage and suicide, clears its death sound name, draws no health or shield
 * display and uses the catcher mesh.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using System.Numerics;
using System.Collections.Generic;
using dalbeVia.Net.Replication;

namespace Cuby
{
    public class CatchPawn : UT_Pawn
    {
        public override int MaxHealth { get { return 100; } }
        public override int MaxShield { get { return 0; } }

        public CatchPawn() : base()
        { }

        public CatchPawn(Vector3 InPosition, Quaternion InRotation) : base(InPosition, InRotation)
        {}

        public override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            // Catching is decided only on the server.
            if (!IsServer) return;

            CatchGame game = ServerCore.Game as CatchGame;
            if (game == null) return;

            // Works on a copy because RunnerCaught kills and may spawn pawns, which changes the
            // actor list while this loop runs.
            List<Actor> actorListCopy = new List<Actor>(SharedCore.Actors);

            BoundingBox hitBox = GetHitBox();

            foreach (Actor actor in actorListCopy)
            {
                RunnerPawn runner = actor as RunnerPawn;

                if (runner == null)
                {
                    continue;
                }

                BoundingBox runnerHitBox = runner.GetHitBox();
                if (!hitBox.Intersects(runnerHitBox))
                {
                    continue;
                }

                Vector3 origin = Position;
                Vector3 destination = runner.Position;

                // The trace from catcher to runner checks only colliders, so overlapping boxes
                // separated by a wall do not count as a catch.
                TraceResult result = Actor.Trace(ref origin, ref destination, ETraceFlags.OnlyColliders | ETraceFlags.FastActorCollision);

                // A trace that hits nothing or hits a runner pawn counts as a catch.
                if (result == null || result.Object is RunnerPawn)
                {
                    game.RunnerCaught(runner, this);
                }
            }
        }

        // Why would you want fall damage?
        public override void TakeFallDamage()
        { }

        /// <summary>
        /// Empty override, so suicide does nothing for this pawn.
        /// </summary>
        public override void Suicide()
        {}

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            DeathSoundName = string.Empty;
        }

        protected override void RootComponentCreated()
        {
            base.RootComponentCreated();

            MeshComponent meshComponent = RootComponent as MeshComponent;

            if(meshComponent != null)
            {
                // The mesh is replaced only when the root component is a MeshComponent.
                meshComponent.Mesh = SharedCore.World.GetMesh("Content/Meshes/Catcher.mesh");
            }
        }

        /// <summary>
        /// Empty override, so no health or shield display is drawn for this pawn.
        /// </summary>
        protected override void DrawHealthShield(SpriteRenderer InCanvas)
        {}
    }
}
