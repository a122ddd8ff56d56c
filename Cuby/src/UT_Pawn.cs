/*
 * Defines a pawn with a shield on top of health, air jumps and double-tap dodging, plus a HUD
 * readout of both values. Incoming damage passes through the base modifier and then the shield,
 * which can soak damage in full above a threshold and only half of it below. Forward and sideways
 * input calls record the pressed directions in DodgeFlags. The movement component reads and clears
 * these flags through ConsumeDodgeFlags once per move, so they only ever cover input received
 * since the last read. The tuning values set in SetDefaultProperties are read by that component
 * when it dodges or air-jumps.
 */
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Numerics;

namespace Cuby
{
    public class UT_Pawn : HumanPawn
    {
        /// <summary>
        /// Replicated reliably, but only to receivers that pass IsValidPawnInfoReceiver. The
        /// private setter means subclasses must change it through SetShield or ShieldAbsorb.
        /// </summary>
        [NetVariable(SendType = ENetSendType.Reliable, ConditionMethod = nameof(IsValidPawnInfoReceiver))]
        public int Shield { get; private set; }

        public override int MaxHealth { get { return 199; } }
        public virtual int MaxShield { get { return 150; } }
        public float AirJumpRange { get; protected set; }
        public float AirJumpBoost { get; protected set; }
        public float WallDodgeDistance { get; protected set; }
        public float DodgeHeight { get; protected set; }
        public float DodgeSpeedFactor { get; protected set; }
        public float DodgeResetTime { get; protected set; }
        /// <summary>
        /// Shield points above this value absorb damage one for one, while points at or below it
        /// take only half of each hit.
        /// </summary>
        public int ShieldAbsorbTreshhold { get; protected set; }
        public int MaxAirJumps { get; protected set; }
        public int MaxDodges { get; protected set; }
        public string ArmorHitSoundName { get; protected set; }
        public string AirJumpSoundName { get; protected set; }
        public string DodgeSoundName { get; protected set; }
        protected override Vector3 NormalMeshScale { get { return new Vector3(2.93f); } }
        protected override Vector3 CrouchedMeshScale { get { return new Vector3(1.86f); } }
        /// <summary>
        /// Direction bits gathered from MoveForward and MoveLeft since the last ConsumeDodgeFlags
        /// call.
        /// </summary>
        protected EDodgeFlags DodgeFlags;

        public UT_Pawn() : base() { }
        public UT_Pawn(Vector3 InPosition, Quaternion InRotation) : base(InPosition, InRotation) { }

        public override void RenderOverlay(SpriteRenderer InCanvas)
        {
            base.RenderOverlay(InCanvas);
            DrawHealthShield(InCanvas);
        }

        /// <summary>
        /// Read-and-clear: a second call in the same frame returns None.
        /// </summary>
        public virtual EDodgeFlags ConsumeDodgeFlags()
        {
            var f = DodgeFlags;

            DodgeFlags = EDodgeFlags.None;

            return f;
        }

        /// <summary>
        /// Worked with the default threshold of 100. With Shield 150 and 30 damage, the 50 points
        /// above the threshold cover the hit, leaving Shield at 120 and returning 0. With Shield
        /// 150 and 80 damage, the upper 50 points are used up, so Shield drops to 100 and 30 damage
        /// remains. Half of that, 15, is taken from the shield, leaving Shield at 85 and returning
        /// 15. Integer halving means a single point of damage below the threshold passes through
        /// untouched.
        /// </summary>
        public virtual int ShieldAbsorb(int InDamage)
        {
            if (Shield == 0)
                return InDamage;

            PlaySound(ArmorHitSoundName, 1.0f, false);

            if (Shield > ShieldAbsorbTreshhold)
            {
                var r = Shield - ShieldAbsorbTreshhold;

                if (r > InDamage)
                {
                    Shield -= InDamage;
                    return 0;
                }
                else
                {
                    Shield = ShieldAbsorbTreshhold;
                    InDamage -= r;
                }
            }

            // The halved share is capped by what is left, so Shield never goes negative.
            var s = Math.Min(InDamage / 2, Shield);

            Shield -= s;
            return InDamage - s;
        }

        public void SetShield(int InShield)
        {
            // Out-of-range requests are clamped, so 500 becomes MaxShield and -5 becomes 0.
            Shield = MathHelper.Clamp(InShield, 0, MaxShield);
        }

        protected override MovementComponent CreateMovementComponent(object[] InParams)
        { return CreateComponent<UT_PawnMovementComponent>(); }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            AirJumpRange = 100.0f;
            AirJumpBoost = 0.0f;
            WallDodgeDistance = 57.0f;
            DodgeHeight = 210.0f;
            DodgeSpeedFactor = 1.5f;
            DodgeResetTime = 0.35f;
            ShieldAbsorbTreshhold = 100;
            MaxAirJumps = 1;
            MaxDodges = 1;
            HitSoundName = "Content/Sounds/Game/Hit.ogg";
            ArmorHitSoundName = "Content/Sounds/Game/ArmorHit.ogg";
            AirJumpSoundName = "Content/Sounds/Game/AirJump.ogg";
            DodgeSoundName = "Content/Sounds/Game/Dodge.ogg";
            // Set after the base defaults so that a subclass overriding MaxShield starts full at
            // its own maximum.
            Shield = MaxShield;
        }

        protected override Mesh GetMesh()
        { return SharedCore.World.GetMesh("Content/Meshes/Gorge.mesh"); }

        protected override void ModifyDamage<T>(ref int InDamage, Pawn InInstigatedBy)
        {
            base.ModifyDamage<T>(ref InDamage, InInstigatedBy);
            // The shield sees the damage only after the base class has modified it.
            InDamage = ShieldAbsorb(InDamage);
        }

        protected override void MoveForward(float InAmount)
        {
            if (InAmount != 0.0f)
                DodgeFlags |= (InAmount > 0.0f ? EDodgeFlags.Forward : EDodgeFlags.Backward);

            base.MoveForward(InAmount);
        }

        protected override void MoveLeft(float InAmount)
        {
            if (InAmount != 0.0f)
                DodgeFlags |= (InAmount > 0.0f ? EDodgeFlags.Left : EDodgeFlags.Right);

            base.MoveLeft(InAmount);
        }

        protected virtual void DrawHealthShield(SpriteRenderer InCanvas)
        {
            var cf = GameCore.Instance.ChatFont;
            var h = GameCore.Instance.Graphics.Height;

            // The health line sits one text height above the shield line, and both are inset 8
            // pixels from the left and bottom edges.
            TextRenderer.DrawText(InCanvas, Health.ToString(), cf,
                new Vector2(8.0f, h - cf.TextHeight * 2 - 8), Color.CornflowerBlue.ToVector4());
            TextRenderer.DrawText(InCanvas, Shield.ToString(), cf,
                new Vector2(8.0f, h - cf.TextHeight - 8), CubyColor.Yellow.ToVector4());
        }
    }
}
