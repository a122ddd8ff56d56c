/*
 * Provides the mode's pawn, whose mesh depends on its team: index 0 gets the red mesh and any
 * other index the blue one.
 */
using dalbeVia.OpenGL;
using System.Numerics;

namespace Cuby
{
    public class CTF_Pawn : UT_Pawn
    {
        protected override Vector3 NormalMeshScale
        {
            get { return HumanPawn.NormalScale; }
        }

        protected override Vector3 CrouchedMeshScale
        {
            get { return HumanPawn.CrouchedScale; }
        }

        public CTF_Pawn()
        {
        }

        public CTF_Pawn(Vector3 InPosition, Quaternion InRotation) : base(InPosition, InRotation)
        {
        }
        
        /// <summary>
        /// The player state can replicate after the pawn exists, and GetMesh returns null without
        /// it, so the mesh is reapplied here once the state arrives.
        /// </summary>
        protected override void OnPlayerStateRep(object InLastValue)
        {
            if (PlayerState == null)
            {
                return;
            }

            MeshComponent meshComponent = RootComponent as MeshComponent;
            if (meshComponent != null)
            {
                meshComponent.Mesh = GetMesh();
            }
        }

        /// <summary>
        /// The team's mesh is looked up in the current world by color, for example
        /// Content/Meshes/CTF_Pawn_Blue.mesh for team index 1.
        /// </summary>
        protected override Mesh GetMesh()
        {
            if (PlayerState == null)
            {
                return null;
            }

            string color = PlayerState.TeamIndex == 0 ? "Red" : "Blue";
            return SharedCore.World.GetMesh(@"Content/Meshes/CTF_Pawn_" + color + ".mesh");
        }
    }
}
