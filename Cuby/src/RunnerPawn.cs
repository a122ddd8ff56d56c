/*
 * Pawn for players who are not catcher: 100 health, no shield, no fall damage, no suicide, no
 * death sound name, no health or shield display, and the runner mesh. CatchPawn looks for this
 * type in its overlap checks.
 */
using dalbeVia.Graphics;
using System.Numerics;

namespace Cuby
{
    public class RunnerPawn : UT_Pawn
    {
        public override int MaxHealth { get { return 100; } }
        public override int MaxShield { get { return 0; } }

        public RunnerPawn() : base()
        {}

        public RunnerPawn(Vector3 InPosition, Quaternion InRotation) : base(InPosition, InRotation)
        {}

        // Why would you want fall damage?
        public override void TakeFallDamage()
        {}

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

            if (meshComponent != null)
            {
                // Set only when the root component is a MeshComponent.
                meshComponent.Mesh = SharedCore.World.GetMesh("Content/Meshes/Runner.mesh");
            }
        }

        /// <summary>
        /// Empty, so no health or shield display is drawn.
        /// </summary>
        protected override void DrawHealthShield(SpriteRenderer InCanvas)
        {}
    }
}
