/*
 * Instant-hit beam actor. The two-argument constructor traces along a direction up to Range and
 * stores Start and End as replicated vectors sent once. On creation the server plays the firing
 * sound and disposes itself, and a traced DestructiblePawn is pushed and killed. Clients build a
 * mesh of eight quads from Start to End and dispose the actor after LIFE_TIME seconds.
 */
using dalbeVia;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Cuby
{
    public class InstaBeam : Actor
    {
        //
        // Constants
        //

        private const float LIFE_TIME = 0.3f;

        /// <summary>
        /// The vertex array in GetBeamMesh is sized from these two constants, 8 × 4 = 32, and
        /// exactly eight CreateBeamPlane calls fill it.
        /// </summary>
        private const int NUM_BEAM_PLANES = 8;
        private const int VERTICES_PER_PLANE = 4;
        /// <summary>
        /// Full width: each plane's vertices sit half of it, 4 units, on either side of the beam
        /// axis.
        /// </summary>
        private const int BEAM_WIDTH = 8;

        //
        // Static properties
        //

        public static CubyMaterial BeamMaterial;

        //
        // Static fields
        //

        public static readonly Vector2[] BeamTexCoords = new Vector2[]
        {
            Vector2.Zero,
            Vector2.UnitY,
            Vector2.UnitX,
            Vector2.One
        };

        /// <summary>
        /// Two triangles per quad. Vertices 0 and 1 are at the start and 2 and 3 at the end, and
        /// GetBeamMesh adds plane index × 4 to each value.
        /// </summary>
        public static readonly byte[] BeamIndices = new byte[]
        {
            0, 1, 2,
            2, 1, 3
        };

        /// <summary>
        /// Only the start vertices get this offset, so the near end is drawn 20 units below Start
        /// while the far end meets End exactly.
        /// </summary>
        public static readonly Vector3 BeamOffset = new Vector3(0, -20.0f, 0);

        //
        // Replicated fields
        //

        [NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)] private Vector3 Start;
        /// <summary>
        /// Start and End are set only at spawn and sent only with the initial replication, and the
        /// client mesh is built from them.
        /// </summary>
        [NetVariable(SendType = ENetSendType.ReliableSequenced, OnlyInitial = true)] private Vector3 End;

        //
        // Properties
        //

        public Pawn OwnerPawn => Owner as Pawn;

        public string BeamSoundName
        {
            get;
            private set;
        }

        public string HitSoundName
        {
            get;
            private set;
        }

        public float Range
        {
            get;
            private set;
        }

        public float ImpactStrength
        {
            get;
            private set;
        }

        //
        // Private fields
        //

        private MeshComponent _BeamComponent;
        /// <summary>
        /// _TraceResult and _Dir are set only by the two-argument constructor. On the client,
        /// GetBeamMesh recomputes _Dir from End − Start.
        /// </summary>
        private TraceResult _TraceResult;
        private Vector3 _Dir;

        private float _LifeTimer;

        //
        // Constructors
        //

        public InstaBeam() : base() {}
        public InstaBeam(Vector3 InStart, Vector3 InDir) : base()
        {
            Start = InStart;
            _Dir = InDir;
            Vector3 TraceStart = Start;
            // TraceStart and TraceEnd are copies because Trace takes them by ref.
            Vector3 TraceEnd = TraceStart + _Dir * Range;

            _TraceResult = Trace(OwnerPawn, ref TraceStart, ref TraceEnd, ETraceFlags.OnlyColliders | ETraceFlags.FastActorCollision);
            // End is the hit point when the trace returns a result, otherwise the point at full
            // Range. For example, a hit at Distance 250 with a direction of length 1 gives End =
            // Start + 250 × _Dir.
            End = Start + _Dir * (_TraceResult != null ? _TraceResult.Distance : Range);
        }

        //
        // Inherited methods
        //

        public override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            // Only clients count down the lifetime, because the server disposes the beam in
            // Created.
            if(IsClient)
            {
                TickLife(InDeltaTime);
            }
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            BeamSoundName = "Content/Sounds/Game/InstaBeam.ogg";
            HitSoundName = "Content/Sounds/Game/HitSound.ogg";

            Range = 10000.0f;
            ImpactStrength = 1000.0f;

            HasManualMovement = true;
        }

        protected override void Created()
        {
            base.Created();

            if(IsServer)
            {
                OwnerPawn?.PlaySound(BeamSoundName, 1.0f);
            }

            StopReplication();

            if(IsServer)
            {
                Dispose();
            }

            // Every hit DestructiblePawn is pushed along _Dir by ImpactStrength, 1000 by default,
            // before the kill check.
            if(_TraceResult?.Object is DestructiblePawn HitPawn)
            {
                HitPawn.AddImpact(_Dir * ImpactStrength, false);

                // The pawn is killed when there is no owner pawn, when it is on another team, or
                // when FriendlyFireScale is positive.
                if(
                    OwnerPawn == null ||
                    HitPawn.PlayerState.TeamIndex != OwnerPawn.PlayerState.TeamIndex ||
                    ServerCore.Game.FriendlyFireScale > 0.0)
                {
                    (Owner?.Owner as Player)?.PlaySound(HitSoundName, 1.0f, true);
                    HitPawn.Die<InstaDamage>((OwnerPawn?.Owner as Player), false);
                }
            }
        }

        protected override void Destroyed()
        {
            base.Destroyed();

            // Only clients create the component. The material list holds the shared static
            // BeamMaterial and is cleared before the mesh is disposed.
            if(_BeamComponent != null)
            {
                _BeamComponent.Mesh.Materials.Clear();
                _BeamComponent.Mesh.Dispose();
            }
        }

        protected override void CreateDefaultComponents(object[] InParams)
        {
            if(!IsClient)
            {
                return;
            }

            // The material is loaded once and then reused by all later beams through the static
            // field.
            if(BeamMaterial == null)
            {
                BeamMaterial = CubyMaterial.FromMaterialFile(@"Content/Materials/Meshes/Beam.mat", @"Meshes/");
            }

            _BeamComponent = CreateComponent<MeshComponent>();
            _BeamComponent.Mesh = GetBeamMesh();
            _BeamComponent.Mesh.Materials.Add(BeamMaterial);
            _BeamComponent.NoDrawWhenViewTarget = false;
        }

        //
        // Private methods
        //

        private Mesh GetBeamMesh()
        {
            if(!IsClient)
            {
                return null;
            }

            // The direction is recomputed from the replicated end points, because _Dir is not
            // replicated.
            _Dir = Vector3.Normalize(End - Start);

            VertexPos3Nor3Tan3Tex2[] Vertices = new VertexPos3Nor3Tan3Tex2[NUM_BEAM_PLANES * VERTICES_PER_PLANE];
            List<uint> DefaultPartIndices = new List<uint>();

            int VertexIndex = 0;
            // FirstDir is perpendicular to the beam and the world Y axis, and SecondDir is
            // perpendicular to both. The two mid directions are normalized sums and differences of
            // these, lying between them.
            Vector3 FirstDir = Vector3.Cross(_Dir, Vector3.UnitY);
            Vector3 SecondDir = Vector3.Cross(_Dir, FirstDir);

            Vector3 FirstMidDir = Vector3.Normalize(FirstDir + SecondDir);
            Vector3 SecondMidDir = Vector3.Normalize(SecondDir - FirstDir);

            CreateBeamPlane(Vertices, FirstDir, ref VertexIndex);
            CreateBeamPlane(Vertices, FirstMidDir, ref VertexIndex);
            CreateBeamPlane(Vertices, SecondDir, ref VertexIndex);
            CreateBeamPlane(Vertices, SecondMidDir, ref VertexIndex);

            // A negated direction puts the same four positions in swapped order, so these four
            // calls repeat the first four planes with reversed triangle winding.
            CreateBeamPlane(Vertices, -FirstDir, ref VertexIndex);
            CreateBeamPlane(Vertices, -FirstMidDir, ref VertexIndex);
            CreateBeamPlane(Vertices, -SecondDir, ref VertexIndex);
            CreateBeamPlane(Vertices, -SecondMidDir, ref VertexIndex);

            // Plane p uses vertices p×4 to p×4+3, so plane 2 gives 8, 9, 10, 10, 9, 11, for 48
            // indices in total.
            for(int PlaneIndex=0;PlaneIndex < NUM_BEAM_PLANES;PlaneIndex++)
            {
                for(int IndexIndex=0;IndexIndex < BeamIndices.Length;IndexIndex++)
                {
                    DefaultPartIndices.Add((uint)(PlaneIndex * 4 + BeamIndices[IndexIndex]));
                }
            }

            ModelPart BeamPart = new ModelPart(DefaultPartIndices.ToArray());
            // The material list starts empty, and CreateDefaultComponents adds BeamMaterial
            // afterwards.
            return new Mesh(new PBR_Model(new List<ModelPart> { BeamPart }, Vertices), new List<CubyMaterial>());
        }

        private void CreateBeamPlane(VertexPos3Nor3Tan3Tex2[] InVertices, Vector3 InDir, ref int InOutIndex)
        {
            InVertices[InOutIndex].Position = Start + BeamOffset + InDir * BEAM_WIDTH * 0.5f;
            InVertices[InOutIndex + 1].Position = Start + BeamOffset - InDir * BEAM_WIDTH * 0.5f;
            InVertices[InOutIndex + 2].Position = End + InDir * BEAM_WIDTH * 0.5f;
            InVertices[InOutIndex + 3].Position = End - InDir * BEAM_WIDTH * 0.5f;

            // The texture U coordinate runs from 0 at the start vertices to 1 at the end vertices,
            // and V runs across the width.
            for(int VerticeIndex=0;VerticeIndex < BeamTexCoords.Length;VerticeIndex++)
            {
                InVertices[InOutIndex + VerticeIndex].TexCoords = BeamTexCoords[VerticeIndex];
            }

            // Advancing by 4 makes the next call fill the next quad.
            InOutIndex += 4;
        }

        private void TickLife(float InDeltaTime)
        {
            _LifeTimer += InDeltaTime;

            // With LIFE_TIME at 0.3, the beam stays visible for about 0.3 seconds.
            if(_LifeTimer >= LIFE_TIME)
            {
                Dispose();
            }
        }
    }
}
