/*
 * Extends human pawn movement with UT-style double-tap dodges, wall dodges while falling, and a
 * limited number of air jumps. On the client, CheckDodge runs on the first step of each move and
 * consumes the pawn's direction flags. A second fresh press of the same direction within the
 * configured double-click time packs that dodge type into the upper four bits of the move flags.
 * The fall, run and walk modes call TryDodge after their normal move, and TryDodge unpacks those
 * bits and sets the dodge velocity. Spent dodges are refilled only after landing starts a reset
 * timer and that timer runs out.
 */
using dalbeVia.Core;
using System;

namespace Cuby
{
    public class UT_PawnMovementComponent : HumanPawnMovementComponent
    {
        /// <summary>
        /// Zero means the timer is idle. HitFloor arms it and TickDodgeDelay counts it down.
        /// </summary>
        private float _DodgeResetTimer;
        private float _DodgeDoubleClickTimer;
        private int _DodgesRemaining;
        /// <summary>
        /// The direction from the first tap, waiting for its matching second tap.
        /// </summary>
        private EDodgeType _TempDodgeType;
        private EDodgeFlags _LastDodgeFlags;

        public UT_Pawn OwnerPawn { get; protected set; }

        public override void HitFloor(Block InBlock, ref System.Numerics.Vector3 InHitNormal)
        {
            base.HitFloor(InBlock, ref InHitNormal);

            var m = SharedCore.World.BlockTypeList[InBlock.TypeId].Material;

            // Landing on a surface with friction of 1 or more after spending a dodge divides the
            // velocity by that friction, so a friction of 2 halves the landing speed.
            if (m != null && m.Friction >= 1.0f && _DodgesRemaining < OwnerPawn.MaxDodges)
                OwnerPawn.Velocity /= m.Friction;

            if (IsClient)
                ResetDodgeDoubleClick(EDodgeType.None);

            // The timer is armed only when it is idle and a dodge has been spent, so repeated
            // floor hits do not restart it.
            if (_DodgeResetTimer == 0.0f && _DodgesRemaining != OwnerPawn.MaxDodges)
                _DodgeResetTimer = OwnerPawn.DodgeResetTime;
        }

        protected override void SetupComponent()
        {
            base.SetupComponent();

            // The rest of the class assumes the owner is a UT_Pawn.
            OwnerPawn = Owner as UT_Pawn;

            _DodgesRemaining = OwnerPawn.MaxDodges;
        }

        protected override void CreateMovementModes()
        {
            // Only fall, run and walk use UT subclasses that call TryDodge, so crouch, fly and
            // ghost never dodge.
            CrouchMode = CreateMode<HumanPawnMovementComponent.CrouchMovement>();
            FallMode = CreateMode<UT_PawnMovementComponent.UT_FallMovement>();
            FlyMode = CreateMode<HumanPawnMovementComponent.FlyMovement>();
            GhostMode = CreateMode<HumanPawnMovementComponent.GhostMovement>();
            RunMode = CreateMode<UT_PawnMovementComponent.UT_RunMovement>();
            WalkMode = CreateMode<UT_PawnMovementComponent.UT_WalkMovement>();
        }

        protected override void Move(float InDeltaTime, EStepFlags InStepFlags,
            ref byte InOutMoveFlags, ref System.Numerics.Vector3 InAccelDir)
        {
            // The flags are consumed only on the first step, so one move that is split into
            // several steps cannot count the same input twice.
            if (InStepFlags.HasFlag(EStepFlags.First))
                CheckDodge(InDeltaTime, ref InOutMoveFlags);

            if (_DodgeResetTimer > 0.0f)
                TickDodgeDelay(InDeltaTime);

            base.Move(InDeltaTime, InStepFlags, ref InOutMoveFlags, ref InAccelDir);
        }

        protected virtual void TickDodgeDelay(float InDeltaTime)
        {
            _DodgeResetTimer -= InDeltaTime;

            // With the default reset time of 0.35 s and steps of 0.1 s, the fourth step drives the
            // timer to -0.05; it is then zeroed and the dodges are refilled.
            if (_DodgeResetTimer <= 0.0f)
            {
                _DodgeResetTimer = 0.0f;
                _DodgesRemaining = OwnerPawn.MaxDodges;
            }
        }

        protected virtual EDodgeType GetDodgeType(EDodgeFlags InDodgeFlags)
        {
            // Keeps only the bits that were not set last time, so a held direction counts once, on
            // the frame it is pressed.
            var c = (InDodgeFlags ^ _LastDodgeFlags) & InDodgeFlags;

            // The lowest newly set bit wins: bit i maps to dodge type i + 1, which keeps the value
            // small enough for the four-bit field used in CheckDodge.
            for (var i = 0; i < 4; ++i)
                if (c.HasFlag((EDodgeFlags)(1 << i)))
                    return (EDodgeType)(i + 1);

            return EDodgeType.None;
        }

        protected virtual void CheckDodge(float InDeltaTime, ref byte OutMoveFlags)
        {
            if (!IsClient)
                return;

            var dodgeFlags = OwnerPawn.ConsumeDodgeFlags();
            var dodgeType = GetDodgeType(dodgeFlags);

            _LastDodgeFlags = dodgeFlags;

            if (dodgeType != EDodgeType.None)
            {
                if (dodgeType == _TempDodgeType)
                {
                    // The type moves into the upper nibble of the move flags, where TryDodge reads
                    // it back with a shift of 4.
                    OutMoveFlags |= (byte)((byte)dodgeType << 4);
                    ResetDodgeDoubleClick(EDodgeType.None);
                }
                else
                    ResetDodgeDoubleClick(dodgeType);
            }
            else
            {
                // The window advances only on frames with no fresh press.
                _DodgeDoubleClickTimer += InDeltaTime;

                if (_DodgeDoubleClickTimer >= SharedCore.Config.DodgeDoubleClickTime)
                    ResetDodgeDoubleClick(EDodgeType.None);
            }
        }

        protected virtual void TryDodge(byte InMoveFlags)
        {
            // The move flags arrive cast to a byte, and their upper four bits carry the dodge type
            // set by CheckDodge.
            var f = (EDodgeType)(InMoveFlags >> 4);

            if (f == EDodgeType.None || _DodgesRemaining <= 0
                || (Mode != FallMode && Mode != RunMode && Mode != WalkMode))
                return;

            var p = OwnerPawn;

            p.GetForwardLeft(out var fw, out var lf);

            // The forward vector is flattened to the horizontal plane so that looking up or down
            // does not tilt a forward or backward dodge.
            var n = System.Numerics.Vector3.Normalize(new System.Numerics.Vector3(fw.X, 0.0f, fw.Z));
            var nf = System.Numerics.Vector3.Zero;

            if (f == EDodgeType.Forward) nf = n;
            else if (f == EDodgeType.Backward) nf = -n;
            else if (f == EDodgeType.Left) nf = lf;
            else if (f == EDodgeType.Right) nf = -lf;

            if (Mode == FallMode)
            {
                // A dodge in the air needs a wall. The trace starts half the pawn's height below
                // its position and runs WallDodgeDistance opposite to the dodge direction; with no
                // hit, the dodge is dropped.
                System.Numerics.Vector3 sp = p.RootComponent.RepPosition
                    - System.Numerics.Vector3.UnitY * p.Scale.Y * 0.5f, se = sp - nf * p.WallDodgeDistance;

                if (Actor.Trace(ref sp, ref se, ETraceFlags.OnlyColliders | ETraceFlags.OnlyWorld
                    | ETraceFlags.OnlyVisible) == null)
                    return;

                if (IsServer)
                    p.TakeFallDamage();
            }

            // r is the horizontal direction at right angles to the dodge, and the velocity along
            // it is kept so that sideways momentum survives the dodge. A GroundSpeed of 400 with
            // the default factor of 1.5 gives 600 along the dodge direction.
            var r = System.Numerics.Vector3.Cross(System.Numerics.Vector3.UnitY, nf);

            p.Velocity = p.DodgeSpeedFactor * p.GroundSpeed * nf
                + System.Numerics.Vector3.Dot(p.Velocity, r) * r;
            p.Velocity.Y = p.DodgeHeight;
            // Each dodge enters falling, so the next one in the air needs a wall.
            Mode = FallMode;
            --_DodgesRemaining;
            p.PlayOwnedSound(p.DodgeSoundName, 1.0f, false);
        }

        protected virtual void ResetDodgeDoubleClick(EDodgeType InDodgeType)
        {
            _DodgeDoubleClickTimer = 0.0f;
            _TempDodgeType = InDodgeType;
        }

        protected class UT_FallMovement : HumanPawnMovementComponent.FallMovement
        {
            protected UT_PawnMovementComponent Component;
            protected int AirJumpsRemaining;

            public UT_FallMovement(UT_PawnMovementComponent InComponent) : base(InComponent)
            { Component = InComponent; }

            public override void End()
            {
                base.End();
                // The air jumps are refilled to MaxAirJumps each time End runs.
                AirJumpsRemaining = Component.OwnerPawn.MaxAirJumps;
            }

            public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags, 
                ref System.Numerics.Vector3 InAccelDir)
            {
                if (InMoveFlags.HasFlag(EHumanMoveFlags.Jump))
                    AirJump();

                // TryDodge runs after the base fall move has updated the pawn.
                base.Move(InDeltaTime, InMoveFlags, ref InAccelDir);
                Component.TryDodge((byte)InMoveFlags);
            }

            protected virtual void AirJump()
            {
                UT_Pawn p = Component.OwnerPawn;

                // An air jump is allowed only while the vertical speed is within AirJumpRange,
                // which is 100 by default. A speed of -80 passes, while 150 does not.
                if (AirJumpsRemaining <= 0
                    || System.Math.Abs(p.Velocity.Y) > p.AirJumpRange)
                    return;

                --AirJumpsRemaining;
                p.PlayOwnedSound(p.AirJumpSoundName, 1.0f, false);
                p.Velocity.Y = p.JumpHeight + p.AirJumpBoost;
                Component.Mode = Component.FallMode;
            }
        }

        protected class UT_RunMovement : HumanPawnMovementComponent.RunMovement
        {
            protected UT_PawnMovementComponent Component;

            public UT_RunMovement(UT_PawnMovementComponent InComponent) : base(InComponent)
            { Component = InComponent; }

            public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags,
                ref System.Numerics.Vector3 InAccelDir)
            { base.Move(InDeltaTime, InMoveFlags, ref InAccelDir); Component.TryDodge((byte)InMoveFlags); }
        }

        protected class UT_WalkMovement : HumanPawnMovementComponent.WalkMovement
        {
            protected UT_PawnMovementComponent Component;

            public UT_WalkMovement(UT_PawnMovementComponent InComponent) : base(InComponent)
            { Component = InComponent; }

            public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags,
                ref System.Numerics.Vector3 InAccelDir)
            { base.Move(InDeltaTime, InMoveFlags, ref InAccelDir); Component.TryDodge((byte)InMoveFlags); }
        }
    }
}
