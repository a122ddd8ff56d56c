/*
 * Drives a human pawn's movement with client-side prediction and server reconciliation. On the
 * client viewing the pawn, PreTickPhysics turns buffered input into a unit acceleration direction
 * and move flags. TickPhysics then runs the current mode locally and sends the same input, view
 * angles and resulting position to the server through ServerMove. The server replays the step. If
 * its position or tick clock drifts too far from the client's, it pushes back a saved snapshot and
 * ignores further moves until the client acknowledges. Nested mode classes hold the per-state
 * physics and switch among themselves through the Mode property.
 */
namespace Cuby;

public class HumanPawnMovementComponent : MovementComponent
{
    /// <summary>
    /// Largest distance, in world units, allowed between the server's replayed position and the
    /// position the client reports before ServerMove forces a correction.
    /// </summary>
    private const float MAX_POSITION_ERROR = 0.1f;
    /// <summary>
    /// Serves two roles: the seconds of drift tolerated between the client and server tick clocks,
    /// and the interval at which the server refreshes its correction snapshot.
    /// </summary>
    private const float MAX_TIME_ERROR = 0.5f;

    /// <summary>
    /// Change only through Mode, so that the End and Begin hooks run.
    /// </summary>
    private HumanPawnMovementMode? _Mode;
    /// <summary>
    /// Blocks found under the pawn by the last base check, sorted nearest first; fall and fly modes
    /// clear it when they begin.
    /// </summary>
    private List<Block>? _BaseBlockList;

    /// <summary>
    /// Horizontal span of the base blocks, each stored as (min, max) in world units; CheckBase
    /// rebuilds them and CheckLedge clamps the pawn inside them.
    /// </summary>
    private Vector2 _XRange, _ZRange;

    /// <summary>
    /// Server snapshot sent by a correction, refreshed on a timer, on teleport and on impact, so a
    /// correction rewinds the client to the last snapshot rather than to the server's current
    /// state.
    /// </summary>
    private Vector3 _CorrectionPosition;
    private Vector3 _CorrectionVelocity;
    /// <summary>
    /// Accumulates server tick time; when it reaches MAX_TIME_ERROR the snapshot is refreshed and
    /// the remainder is kept.
    /// </summary>
    private float _CorrectionSaveTimer;
    private byte _CorrectionModeIndex;

    /// <summary>
    /// Set on the server while a correction is in flight; ServerMove drops every incoming move
    /// until ServerCorrectionResponse clears it.
    /// </summary>
    private bool _WaitingForCorrectionResponse;

    /// <summary>
    /// Both clocks advance by one fixed tick: the client clock per ServerMove received, the server
    /// clock per server physics tick. Their difference is how far the client has run ahead or
    /// fallen behind since the last reset.
    /// </summary>
    private float _ClientTime;
    private float _ServerTime;

    /// <summary>
    /// Input gathered in PreTickPhysics and consumed by Move in the same tick; set only on the
    /// controlling client.
    /// </summary>
    private Vector3 _AccelDir;
    private byte _MoveFlags;

    /// <summary>
    /// True when a standing, non-crouching pawn overlaps no blocks. Otherwise it checks whether the
    /// centre raised by half the standing-minus-crouched height, where a standing box on the same
    /// feet would sit, is free. Because &amp;&amp; binds tighter than ||, that teleport check runs
    /// only when the first three conditions together fail.
    /// </summary>
    public override bool CanUseJumpPad =>
        OwnerPawn.RootComponent != null && Mode != CrouchMode && !SharedCore.World.IsIntersectingBlocks(OwnerPawn.RootComponent.GetBoundingBox()) ||
        CanTeleportTo(OwnerPawn.RepPosition + Vector3.UnitY * (HumanPawn.NormalScale.Y - HumanPawn.CrouchedScale.Y) * 0.5f);

    /// <summary>
    /// Tallest rise, in world units, that HitWall lets the pawn climb at once; GetBaseBlockList
    /// also uses it as the depth searched below the feet.
    /// </summary>
    public virtual float MaxStepHeight => 28.5f;
    /// <summary>
    /// True in run, walk and crouch modes, since walk and crouch derive from RunMovement; fall, fly
    /// and ghost cannot step.
    /// </summary>
    public virtual bool CanStep => Mode is RunMovement;

    public HumanPawnMovementMode? Mode
    {
        get => _Mode;
        // Assigning the current mode is a no-op, so Begin is not re-run. Otherwise the old mode
        // ends before the new one begins, and the pawn records the concrete mode class, or null
        // when cleared.
        set
        {
            if (_Mode == value) return;
            _Mode?.End();
            _Mode = value;
            _Mode?.Begin();
            OwnerPawn.MovementType = _Mode?.GetType();
        }
    }
    /// <summary>
    /// OwnerPawn is set in SetupComponent and the mode properties in CreateMovementModes; they hold
    /// null until Created runs.
    /// </summary>
    public HumanPawn OwnerPawn { get; protected set; } = null!;
    public HumanPawnMovementMode CrouchMode { get; protected set; } = null!;
    public HumanPawnMovementMode FallMode { get; protected set; } = null!;
    public HumanPawnMovementMode FlyMode { get; protected set; } = null!;
    public HumanPawnMovementMode GhostMode { get; protected set; } = null!;
    public HumanPawnMovementMode RunMode { get; protected set; } = null!;
    public HumanPawnMovementMode WalkMode { get; protected set; } = null!;
    /// <summary>
    /// Block the pawn stands on, chosen by CheckBase or by a successful step up; fall and fly modes
    /// clear it.
    /// </summary>
    public Block? BaseBlock { get; private set; }

    public override void PreTickPhysics()
    {
        base.PreTickPhysics();

        // Only the client viewing this pawn gathers input; elsewhere _AccelDir and _MoveFlags keep
        // their values.
        if (!IsControllerClient())
            return;

        // Input is rotated into the mode's frame first: yaw only for falling and ground modes,
        // full view rotation for flying, so flight follows the camera pitch.
        TransformInputVector(Mode!.GetInputTransformRotation());

        // Both input vectors are drained and summed, then normalized, so combined input never
        // exceeds unit length; e.g. (1,0,0) plus (0,0,1) becomes about (0.707,0,0.707). The zero
        // check avoids normalizing a zero vector, which yields NaN.
        _AccelDir = ConsumeInputVector(ref InputVector) + ConsumeInputVector(ref RawInputVector);
        if (_AccelDir != Vector3.Zero) _AccelDir = Vector3.Normalize(_AccelDir);
        _MoveFlags = ConsumeMoveFlags();
    }

    public override void TickPhysics(float InDeltaTime, EStepFlags InStepFlags)
    {
        base.TickPhysics(InDeltaTime, InStepFlags);

        // The controlling client predicts its own step every tick; ServerMove replays it on the
        // server.
        if (IsControllerClient())
            Move(InDeltaTime, InStepFlags);

        if (!base.IsServer)
            return;

        // Advances by the fixed tick constant rather than InDeltaTime, so it stays comparable with
        // _ClientTime, which ServerMove advances by the same constant.
        _ServerTime += Actor.PHYSICS_TICK_TIME;
        _CorrectionSaveTimer += Actor.PHYSICS_TICK_TIME;
        // Subtracting instead of zeroing keeps any overshoot, so snapshots stay on a steady
        // half-second cadence.
        if (_CorrectionSaveTimer >= MAX_TIME_ERROR)
        {
            SetCorrectionData();
            _CorrectionSaveTimer -= MAX_TIME_ERROR;
        }
    }

    public override void Move(float InDeltaTime, EStepFlags InStepFlags)
    {
        if (!IsMovementSetup)
            return;

        // The flags and direction that drove the local step are sent unchanged so the server
        // replays identical input. The position sent is the post-move one the server checks
        // against.
        Move(InDeltaTime, InStepFlags, ref _MoveFlags, ref _AccelDir);
        ServerMove(_MoveFlags, OwnerPawn.Yaw, OwnerPawn.Pitch, OwnerPawn.RootComponent.RepPosition, _AccelDir);
    }

    /// <summary>
    /// Velocity shaping is delegated to the active mode; with no mode the velocity passes through
    /// unchanged.
    /// </summary>
    public override void ModifyVelocity(float InDeltaTime, ref Vector3 InOutVelocity) =>
        _Mode?.ModifyVelocity(InDeltaTime, ref InOutVelocity);

    public override string ToString()
    {
        return _Mode == null ? "None" : _Mode.GetType().Name;
    }

    /// <summary>
    /// When the mode can step, tries to climb onto the hit block. If the block's top is above the
    /// pawn's feet by less than MaxStepHeight and the raised spot is free, the pawn is lifted and
    /// the block becomes its base. Otherwise the velocity component along the hit normal is removed
    /// so the pawn slides.
    /// </summary>
    public override void HitWall(Block InBlock, ref Vector3 InHitNormal)
    {
        SceneComponent? rootComp = OwnerPawn?.RootComponent;

        if (rootComp != null && CanStep)
        {
            // Compares the hit block's top with the pawn's feet (centre minus half height). For
            // example, a block top at 64 with feet at 48 gives diffY 16, within the step height,
            // while feet at 30 give 34 and no step.
            float blockY = SharedCore.World.GetBlockPos(InBlock.Position).ToSizedVector3().Y + SharedCore.World.BlockSize;
            float pawnY = OwnerPawn!.RepPosition.Y - OwnerPawn.Scale.Y * 0.5f;
            float diffY = blockY - pawnY;

            if (diffY > 0 && diffY < MaxStepHeight)
            {
                // Lifted by the gap plus SMALL_DISTANCE so the new box clears the block top, and
                // shifted by twice SMALL_DISTANCE against the hit normal.
                Vector3 newPos = OwnerPawn.RepPosition + Vector3.UnitY * (diffY + Actor.SMALL_DISTANCE) - InHitNormal * Actor.SMALL_DISTANCE * 2;
                BoundingBox rootCompBox = rootComp.GetBoundingBox(newPos);
                // The step is taken only if the pawn fits there; otherwise it falls through to
                // sliding.
                if (!SharedCore.World.IsIntersectingBlocks(rootCompBox))
                {
                    rootComp.SetPosition(newPos);
                    BaseBlock = InBlock;
                    return;
                }
            }
        }

        // slide against walls
        OwnerPawn.Velocity += InHitNormal * Vector3.Dot(OwnerPawn.Velocity, -InHitNormal);
    }

    /// <summary>
    /// Handles landing after a fall. It caps speed at ground speed, plays a random landing sound
    /// from the block's material and switches to run mode. Vertical velocity is zeroed in every
    /// mode.
    /// </summary>
    public override void HitFloor(Block InBlock, ref Vector3 InHitNormal)
    {
        if (Mode == FallMode)
        {
            // Compared squared to avoid a square root; e.g. with ground speed 400, a landing at
            // 500 units per second keeps its direction but drops to 400.
            float maxSpeedSquared = OwnerPawn!.GroundSpeed * OwnerPawn.GroundSpeed;
            if (OwnerPawn.Velocity.LengthSquared() > maxSpeedSquared)
                OwnerPawn.Velocity = Vector3.Normalize(OwnerPawn.Velocity) * OwnerPawn.GroundSpeed;

            CubyMaterial? material = SharedCore.World.BlockTypeList[InBlock.TypeId].Material;
            if (material != null)
            {
                // Random.Next's upper bound is exclusive, so any listed sound can be picked.
                int idx = SharedCore.Random.Next(0, material.LandSoundNames.Count);
                OwnerPawn.PlayOwnedSound(material.LandSoundNames[idx]);
            }

            // Setting run mode runs its Begin, which finds the base. The zero-length move with no
            // flags then lets run mode settle its base and snap the pawn onto the block top at
            // once.
            Mode = RunMode;
            Mode.Move(0, EHumanMoveFlags.None, ref _AccelDir);
        }

        // Runs in every mode, so a floor hit always stops vertical motion.
        OwnerPawn!.Velocity.Y = 0;
    }

    /// <summary>
    /// The server snapshots the new state and ignores client moves until they are acknowledged; a
    /// client acknowledges immediately.
    /// </summary>
    public override void OnTeleport()
    {
        base.OnTeleport();

        SetCorrectionData();

        if (IsServer)
            _WaitingForCorrectionResponse = true;
        else
            ServerCorrectionResponse();
    }

    /// <summary>
    /// Snapshots the current state, then forces it onto both server and client in fall mode.
    /// </summary>
    public override void OnImpact()
    {
        base.OnImpact();

        SetCorrectionData();
        CorrectClient(OwnerPawn.RepPosition, OwnerPawn.Velocity, GetModeIndex(FallMode), true);
    }

    /// <summary>
    /// Leaves fly or ghost mode by dropping into fall mode. Returns false only when neither is
    /// active; true means the request was handled, not that the mode changed.
    /// </summary>
    public virtual bool Walk()
    {
        if (Mode != FlyMode && Mode != GhostMode)
            return false;

        // Leaving ghost is refused while the pawn overlaps blocks; leaving fly has no such check.
        if (TryChangeMode(Mode == GhostMode, (int)GameMessage.ID.Walk))
            Mode = FallMode;
        else
            // correct the mode in case the client thinks he is flying/ghosting
            if (IsServer)
                ClientCorrectMode(GetModeIndex(Mode));

        return true;
    }

    /// <summary>
    /// Same contract as Walk: returns false only when already in the requested mode. Entering fly
    /// checks for overlapping blocks from any mode; entering ghost never does.
    /// </summary>
    public virtual bool Fly(bool InGhost)
    {
        if (!InGhost && Mode == FlyMode || InGhost && Mode == GhostMode)
            return false;

        if (TryChangeMode(!InGhost, InGhost ? (int)GameMessage.ID.Ghost : (int)GameMessage.ID.Fly))
            Mode = InGhost ? GhostMode : FlyMode;
        else
            // correct the mode in case the client thinks he is flying/ghosting
            if (IsServer)
                ClientCorrectMode(GetModeIndex(Mode));

        return true;
    }

    /// <summary>
    /// Order matters: the owner pawn must be resolved before the modes are built and before the
    /// first snapshot reads its state.
    /// </summary>
    protected override void Created()
    {
        base.Created();

        SetupComponent();
        CreateMovementModes();
        SetCorrectionData();
    }

    /// <summary>
    /// Clocks restart from zero and the pawn starts in fall mode, so the first floor hit chooses
    /// the ground mode.
    /// </summary>
    protected override void OnMovementSetup()
    {
        ResetNetTime();
        Mode = FallMode;
    }

    protected virtual void SetupComponent()
    {
        // Every mode reads the pawn through OwnerPawn, so the owner is expected to be a HumanPawn.
        OwnerPawn = (Owner as HumanPawn)!;
    }

    /// <summary>
    /// Each mode is created once. Mode checks elsewhere compare against these exact instances by
    /// reference.
    /// </summary>
    protected virtual void CreateMovementModes()
    {
        CrouchMode = this.CreateMode<CrouchMovement>();
        FallMode = this.CreateMode<FallMovement>();
        FlyMode = this.CreateMode<FlyMovement>();
        GhostMode = this.CreateMode<GhostMovement>();
        RunMode = this.CreateMode<RunMovement>();
        WalkMode = this.CreateMode<WalkMovement>();
    }

    protected override void ServerTick(float InDeltaTime) => base.ServerTick(InDeltaTime);

    /// <summary>
    /// Teleport checks use the standing size, so even a crouched pawn is only placed where it could
    /// stand.
    /// </summary>
    protected override BoundingBox GetTeleportBox(SceneComponent InComp, Vector3 InPosition) => InComp.GetBoundingBox(InPosition, HumanPawn.NormalScale);

    /// <summary>
    /// True only on a client whose view target is this pawn, once a root component and mode exist.
    /// This is the one machine that predicts and sends moves.
    /// </summary>
    protected bool IsControllerClient() =>
        IsClient && OwnerPawn?.RootComponent != null && Mode != null && GameCore.Player.ViewTarget == OwnerPawn;

    /// <summary>
    /// When InIsBlocked is set, the change is refused while the pawn overlaps blocks. The server
    /// tells the controller which message applies; clients stay silent. Returns whether the change
    /// may proceed.
    /// </summary>
    protected bool TryChangeMode(bool InIsBlocked, int InSuccessMessageID)
    {
        if (InIsBlocked)
        {
            BoundingBox rootBox = OwnerPawn.RootComponent.GetBoundingBox();
            if (SharedCore.World.IsIntersectingBlocks(rootBox))
            {
                if (IsServer) OwnerPawn.Controller?.ClientLocalizedMessage(typeof(GameMessage), (int)GameMessage.ID.NoSpawn);
                return false;
            }
        }

        if (IsServer)
            OwnerPawn.Controller?.ClientLocalizedMessage(typeof(GameMessage), InSuccessMessageID);

        return true;
    }

    /// <summary>
    /// Casts the raw flags byte to the enum; the direction is passed by ref so a mode can hand it
    /// to whichever mode it switches to.
    /// </summary>
    protected virtual void Move(float InDeltaTime, EStepFlags InStepFlags, ref byte InMoveFlags, ref Vector3 InAccelDir) =>
        _Mode?.Move(InDeltaTime, (EHumanMoveFlags)InMoveFlags, ref InAccelDir);

    /// <summary>
    /// With InSetServerState, the server applies the same state locally first so both sides restart
    /// from identical values; in every case it then awaits acknowledgment and sends the correction.
    /// </summary>
    protected virtual void CorrectClient(Vector3 InPosition, Vector3 InVelocity, byte InModeIndex, bool InSetServerState)
    {
        if (InSetServerState)
        {
            SetModeIndex(InModeIndex);
            OwnerPawn.Teleport(InPosition, OwnerPawn.Rotation);
            OwnerPawn.Velocity = InVelocity;
        }

        // Set before sending, so moves built from the stale client state and arriving meanwhile
        // are dropped.
        _WaitingForCorrectionResponse = true;

        ClientCorrectPosition(InPosition, InVelocity, InModeIndex);
    }

    protected virtual void SetCorrectionData()
    {
        if (!IsServer || OwnerPawn == null)
            return;

        _CorrectionPosition = OwnerPawn.RepPosition;
        _CorrectionVelocity = OwnerPawn.Velocity;
        _CorrectionModeIndex = GetModeIndex(Mode!);
    }

    protected virtual void SetModeIndex(byte InModeIndex)
    {
        // Out-of-range indices are ignored and leave the mode as is; an entry that is not a
        // HumanPawnMovementMode sets Mode to null.
        if (InModeIndex < 0 || InModeIndex >= Modes.Count) return;
        Mode = Modes[InModeIndex] as HumanPawnMovementMode;
    }

    protected virtual void ResetNetTime()
    {
        _ClientTime = 0;
        _ServerTime = 0;
    }

    /// <summary>
    /// Plays a random footstep sound from the base block's material; does nothing without a base or
    /// material.
    /// </summary>
    protected virtual void Step()
    {
        if (BaseBlock == null)
            return;

        CubyMaterial? material = SharedCore.World.BlockTypeList[BaseBlock.TypeId].Material;
        if (material != null)
        {
            int idx = SharedCore.Random.Next(0, material.StepSoundNames.Count);
            OwnerPawn.PlayOwnedSound(material.StepSoundNames[idx]);
        }
    }

    #region client-server communication methods

    /// <summary>
    /// Runs on the client; anywhere else it forwards itself over the network with its arguments. It
    /// adopts the server's mode, position and velocity and counts the correction. It acknowledges
    /// even when the pawn has no root component, so the server's wait flag is cleared either way.
    /// </summary>
    [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
    private void ClientCorrectPosition(Vector3 InServerPosition, Vector3 InServerVelocity, byte InModeIndex)
    {
        if (base.RepManager.NetMode != ENetMode.Client)
        {
            NetCall(2, new object[] { InServerPosition, InServerVelocity, InModeIndex });
            return;
        }

        if (OwnerPawn.RootComponent != null)
        {
            SetModeIndex(InModeIndex);
            OwnerPawn.Teleport(InServerPosition, OwnerPawn.Rotation);
            OwnerPawn.Velocity = InServerVelocity;
            GameCore.Player.NumMovementCorrections++;
        }

        ServerCorrectionResponse();
    }

    /// <summary>
    /// Fixes only the client's mode; unlike a position correction it leaves position alone and
    /// expects no acknowledgment.
    /// </summary>
    [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
    private void ClientCorrectMode(byte InModeIndex)
    {
        if (base.RepManager.NetMode != ENetMode.Client)
        {
            NetCall(1, new object[] { InModeIndex });
            return;
        }

        SetModeIndex(InModeIndex);
    }

    /// <summary>
    /// Server half of prediction. Each received move counts one tick on the client clock. When the
    /// drift, (moves received minus server ticks) times the tick, exceeds MAX_TIME_ERROR, the move
    /// is not replayed and the client is corrected.
    /// </summary>
    [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
    private void ServerMove(byte InMoveFlags, float InClientYaw, float InClientPitch, Vector3 InClientPos, Vector3 InAccelDir)
    {
        if (base.RepManager.NetMode != ENetMode.Server)
        {
            NetCall(4, new object[] { InMoveFlags, InClientYaw, InClientPitch, InClientPos, InAccelDir });
            return;
        }

        // Moves sent before the client applied the last correction are dropped without advancing
        // the client clock.
        if (_WaitingForCorrectionResponse)
            return;

        _ClientTime += Actor.PHYSICS_TICK_TIME;

        bool isTimeCorrectionNeeded = Math.Abs(_ClientTime - _ServerTime) > MAX_TIME_ERROR;

        // View angles are applied even when the move itself is skipped.
        OwnerPawn.SetYawPitch(InClientYaw, InClientPitch);
        if (!isTimeCorrectionNeeded)
        {
            // Replayed with default step flags, whatever the client used locally.
            Move(Actor.PHYSICS_TICK_TIME, default, ref InMoveFlags, ref InAccelDir);
        }

        // The client sent its post-move position, so after an identical replay from identical
        // state both positions should match.
        Vector3 posDiff = OwnerPawn.RootComponent!.RepPosition - InClientPos;
        bool isPositionCorrectionNeeded = posDiff.Length() > MAX_POSITION_ERROR;

        if (isTimeCorrectionNeeded || isPositionCorrectionNeeded)
            CorrectClient(_CorrectionPosition, _CorrectionVelocity, _CorrectionModeIndex, true);
    }

    /// <summary>
    /// Client acknowledgment of a correction or teleport. It clears the wait and zeroes both clocks
    /// so drift is measured afresh; calls arriving while not waiting are ignored.
    /// </summary>
    [NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
    private void ServerCorrectionResponse()
    {
        if (base.RepManager.NetMode != ENetMode.Server)
        {
            NetCall(3, new object[0]);
            return;
        }

        if (_WaitingForCorrectionResponse)
        {
            _WaitingForCorrectionResponse = false;
            ResetNetTime();
        }
    }

    #endregion

    #region movement modes

    /// <summary>
    /// Base of the nested modes; HumanComponent gives typed access to the owning component, or null
    /// when the owner is another component type.
    /// </summary>
    public abstract class HumanPawnMovementMode : MovementMode
    {
        protected HumanPawnMovementComponent? HumanComponent => Component as HumanPawnMovementComponent;

        public HumanPawnMovementMode(MovementComponent InComponent) : base(InComponent)
        { }
    }

    /// <summary>
    /// Walk behaviour for a crouched pawn: it cannot drop off ledges or jump, and it toggles crouch
    /// on the pawn when entered and left.
    /// </summary>
    protected class CrouchMovement : WalkMovement
    {
        public override bool CanLedgeDrop => false;
        public CrouchMovement(MovementComponent InComponent) : base(InComponent)
        { }
        public override void Begin()
        {
            base.Begin();
            HumanComponent!.OwnerPawn.StartCrouch();
        }
        public override void End()
        {
            HumanComponent!.OwnerPawn.StopCrouch();
        }
        public override void ReplicatedBegin(Pawn InOwnerPawn)
        {
            (InOwnerPawn as HumanPawn)?.StartCrouch();
        }
        public override void ReplicatedEnd(Pawn InOwnerPawn)
        {
            (InOwnerPawn as HumanPawn)?.StopCrouch();
        }
        protected override void Jump()
        { }
    }

    /// <summary>
    /// Airborne physics: gravity pulls down to MAX_FALL_SPEED and input accelerates at AccelRate
    /// times AirControl. Horizontal speed is capped at the larger of MaxSpeed2D and the speed
    /// already carried, so momentum from a launch is kept but input cannot raise it.
    /// </summary>
    protected class FallMovement : HumanPawnMovementMode
    {
        /// <summary>
        /// Horizontal speed cap, set to ground speed on Begin; run and walk modes reset and scale
        /// it.
        /// </summary>
        protected float MaxSpeed2D;
        public FallMovement(MovementComponent InComponent) : base(InComponent)
        { }
        public override Quaternion GetInputTransformRotation()
        {
            return Quaternion.CreateFromYawPitchRoll(HumanComponent!.OwnerPawn.Yaw, 0, 0);
        }
        public override void Begin()
        {
            HumanComponent!._BaseBlockList = null;
            HumanComponent.BaseBlock = null;
            MaxSpeed2D = HumanComponent.OwnerPawn.GroundSpeed;
        }
        public override void End()
        { }
        public override void ReplicatedBegin(Pawn InOwnerPawn)
        { }
        public override void ReplicatedEnd(Pawn InOwnerPawn)
        { }
        public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags, ref Vector3 InAccelDir)
        {
            HumanPawn pawn = HumanComponent!.OwnerPawn;
            // Vertical input is dropped; only the horizontal direction is normalized and scaled by
            // the mode's acceleration factor.
            pawn.Acceleration = new Vector3(InAccelDir.X, 0, InAccelDir.Z);

            if (pawn.Acceleration != Vector3.Zero)
            {
                pawn.Acceleration = Vector3.Normalize(pawn.Acceleration);
                ModifyAcceleration(ref pawn.Acceleration);
            }

            pawn.PerformMove(InDeltaTime);
        }
        public override void ModifyVelocity(float InDeltaTime, ref Vector3 InOutVelocity)
        {
            // Taken before this step's acceleration is added, so the cap is the speed the pawn
            // already had or MaxSpeed2D, whichever is larger.
            float maxSpeed2D = GetMaxSpeed2D(ref InOutVelocity);

            // A zero-length step, as in HitFloor, only reapplies the cap and the rest threshold.
            if (InDeltaTime > 0)
            {
                ApplyGravity(InDeltaTime, ref InOutVelocity);
                ApplyFriction(InDeltaTime, ref InOutVelocity);
                InOutVelocity += HumanComponent!.OwnerPawn.Acceleration * InDeltaTime;
            }

            Vector3 vel2D = new(InOutVelocity.X, 0, InOutVelocity.Z);
            if (vel2D.Length() > maxSpeed2D)
            {
                vel2D = Vector3.Normalize(vel2D);
                vel2D *= maxSpeed2D;
            }

            // Without input, very slow horizontal drift is snapped to zero so the pawn comes to
            // rest.
            if (HumanComponent!.OwnerPawn.Acceleration == Vector3.Zero && vel2D.Length() < Actor.MIN_VELOCITY_2D_TRESHOLD)
                vel2D = Vector3.Zero;

            // The vertical component is kept as computed; only the horizontal part is capped.
            InOutVelocity = new(vel2D.X, InOutVelocity.Y, vel2D.Z);
        }
        protected virtual float GetMaxSpeed2D(ref Vector3 InVelocity)
        {
            float vel2DLength = new Vector3(InVelocity.X, 0, InVelocity.Z).Length();
            return vel2DLength > MaxSpeed2D ? vel2DLength : MaxSpeed2D;
        }
        protected virtual void ModifyAcceleration(ref Vector3 InOutAcceleration)
        {
            InOutAcceleration *= HumanComponent!.OwnerPawn.AccelRate * HumanComponent.OwnerPawn.AirControl;
        }
        protected virtual void ApplyGravity(float InDeltaTime, ref Vector3 InOutVelocity)
        {
            // Clamps the full 3D speed, so horizontal speed also counts toward MAX_FALL_SPEED.
            InOutVelocity -= Vector3.UnitY * Actor.GRAVITY * InDeltaTime;

            if (InOutVelocity.Length() > Actor.MAX_FALL_SPEED)
                InOutVelocity = Vector3.Normalize(InOutVelocity) * Actor.MAX_FALL_SPEED;
        }
        protected virtual void ApplyFriction(float InDeltaTime, ref Vector3 InOutVelocity)
        {
        }
    }

    /// <summary>
    /// Direct velocity control: each step sets velocity from input times ground speed (more with
    /// haste), moves, then zeroes velocity. The pawn therefore stops as soon as input stops, and
    /// ModifyVelocity adds nothing.
    /// </summary>
    protected class FlyMovement : HumanPawnMovementMode
    {
        public FlyMovement(MovementComponent InComponent) : base(InComponent)
        { }
        public override Quaternion GetInputTransformRotation()
        {
            return HumanComponent!.OwnerPawn.Rotation;
        }
        public override void Begin()
        {
            HumanComponent!._BaseBlockList = null;
            HumanComponent.BaseBlock = null;
            HumanComponent.OwnerPawn.Acceleration = HumanComponent.OwnerPawn.Velocity = Vector3.Zero;
        }
        public override void End()
        { }
        public override void ReplicatedBegin(Pawn InOwnerPawn)
        { }
        public override void ReplicatedEnd(Pawn InOwnerPawn)
        { }
        public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags, ref Vector3 InAccelDir)
        {
            HumanPawn pawn = HumanComponent!.OwnerPawn;
            // Unit input gives at most maxSpeed; e.g. (0.707,0,0.707) with ground speed 400 gives
            // about (283,0,283), length 400. The clamp below holds longer vectors to maxSpeed.
            pawn.Velocity = InAccelDir;

            if (pawn.Velocity != Vector3.Zero)
            {
                float maxSpeed = pawn.GroundSpeed;
                if (InMoveFlags.HasFlag(EHumanMoveFlags.Haste))
                    maxSpeed *= HumanComponent.OwnerPawn.HasteSpeedMultiplier;

                float maxSpeed2 = maxSpeed * maxSpeed;
                pawn.Velocity *= maxSpeed;

                if (pawn.Velocity.LengthSquared() > maxSpeed2)
                {
                    pawn.Velocity = Vector3.Normalize(pawn.Velocity);
                    pawn.Velocity *= maxSpeed;
                }
            }

            pawn.PerformMove(InDeltaTime);

            // Velocity is not carried into the next tick.
            pawn.Velocity = Vector3.Zero;
        }
        public override void ModifyVelocity(float InDeltaTime, ref Vector3 InOutVelocity)
        {
        }
    }

    /// <summary>
    /// Flying with collision turned off on the pawn while the mode is active.
    /// </summary>
    protected class GhostMovement : FlyMovement
    {
        public GhostMovement(MovementComponent InComponent) : base(InComponent)
        { }
        public override void Begin()
        {
            base.Begin();
            HumanComponent!.OwnerPawn.NoCollision = true;
        }
        public override void End()
        {
            HumanComponent!.OwnerPawn.NoCollision = false;
        }
        public override void ReplicatedBegin(Pawn InOwnerPawn)
        {
            InOwnerPawn.NoCollision = true;
        }
        public override void ReplicatedEnd(Pawn InOwnerPawn)
        {
            InOwnerPawn.NoCollision = false;
        }
    }

    /// <summary>
    /// Ground movement, also the base of walk and crouch. Each step applies the move flags, which
    /// may hand the step to another mode, then moves with friction and no gravity. It then finds
    /// the blocks underneath and undoes the move if support is lost or blocks overlap. Finally it
    /// counts distance for footsteps and snaps onto the base.
    /// </summary>
    protected class RunMovement : FallMovement
    {
        /// <summary>
        /// Friction is integrated in slices no longer than this, so a long frame decelerates like
        /// several short ones.
        /// </summary>
        private const float MAX_FRICTION_TIME_STEP = 1 / 33f;
        /// <summary>
        /// Horizontal distance, in world units, between footstep sounds.
        /// </summary>
        private const float STEP_DISTANCE = 128f;

        private float _TrackedMoveDistance;

        public virtual bool CanLedgeDrop => true;

        public RunMovement(MovementComponent InComponent) : base(InComponent)
        { }
        /// <summary>
        /// CheckLedge uses the ranges from the previous base check, then CheckBase refreshes them;
        /// with nothing below, run mode switches to fall from inside Begin.
        /// </summary>
        public override void Begin()
        {
            MaxSpeed2D = HumanComponent!.OwnerPawn.GroundSpeed;
            _TrackedMoveDistance = 0;

            CheckLedge(ref HumanComponent._XRange, ref HumanComponent._ZRange);
            CheckBase(ref HumanComponent._XRange, ref HumanComponent._ZRange);
        }
        public override void Move(float InDeltaTime, EHumanMoveFlags InMoveFlags, ref Vector3 InAccelDir)
        {
            // Position saved before moving, so a move that leaves the pawn unsupported or inside
            // blocks can be undone.
            SceneComponent compSave = HumanComponent!.OwnerPawn.RootComponent;
            Vector3 posSave = compSave.RepPosition;

            CheckMode(InMoveFlags);

            // CheckMode may have switched to walk, crouch or fall; the step is handed to that mode
            // so this tick's input is not lost.
            if (HumanComponent.Mode != this)
            {
                HumanComponent.Mode!.Move(InDeltaTime, InMoveFlags, ref InAccelDir);
                return;
            }

            base.Move(InDeltaTime, InMoveFlags, ref InAccelDir);

            CheckLedge(ref HumanComponent._XRange, ref HumanComponent._ZRange);
            // CheckBase can itself switch to fall when run mode finds nothing below.
            bool baseBlockFound = CheckBase(ref HumanComponent._XRange, ref HumanComponent._ZRange);

            if (HumanComponent.Mode != this)
                return;

            // With no support or an overlap, the pawn returns to its start and looks for a base
            // again. If there is still none it falls; walk and crouch, which never switch inside
            // CheckBase, fall only here.
            if (!baseBlockFound || SharedCore.World.IsIntersectingBlocks(compSave.GetBoundingBox()))
            {
                compSave.SetPosition(posSave);
                baseBlockFound = CheckBase(ref HumanComponent._XRange, ref HumanComponent._ZRange);
                if (!baseBlockFound)
                    HumanComponent.Mode = HumanComponent.FallMode;
                return;
            }

            // Footsteps and snapping run only after a successful move on a base.
            CheckStep(ref posSave);
            AdjustPositionToBase();
        }
        protected override float GetMaxSpeed2D(ref Vector3 InVelocity)
        {
            // Carried momentum is ignored on the ground, so speed above MaxSpeed2D is cut
            // immediately.
            return MaxSpeed2D;
        }
        protected override void ApplyGravity(float InDeltaTime, ref Vector3 InOutVelocity)
        {
            // no gravity
        }
        protected override void ApplyFriction(float InDeltaTime, ref Vector3 InOutVelocity)
        {
            HumanPawn pawn = HumanComponent!.OwnerPawn;
            float blockFriction = SharedCore.World.BlockTypeList[HumanComponent.BaseBlock!.TypeId].Material!.Friction;

            // With input, velocity is pulled toward the input direction at the same speed, damping
            // sideways motion. For example, velocity (100,0,0), input along Z, step 0.1 and
            // friction 5 give (100,0,0) minus (100,0,-100)×0.5, which is (50,0,50).
            if (pawn.Acceleration != Vector3.Zero)
            {
                float len = InOutVelocity.Length();
                Vector3 dir = Vector3.Normalize(pawn.Acceleration);

                // Also caps the pawn's acceleration length at AccelRate before FallMovement adds
                // it to velocity.
                if (pawn.Acceleration.LengthSquared() > pawn.AccelRate * pawn.AccelRate)
                    pawn.Acceleration = dir * pawn.AccelRate;

                InOutVelocity -= (InOutVelocity - dir * len) * InDeltaTime * blockFriction;
            }
            else
            {
                // Without input, velocity decays at twice the friction rate in slices. The result
                // is the slice-weighted average velocity over the step, ignoring slices whose
                // velocity has reversed, so friction never pushes the pawn backwards. E.g. one
                // full slice of 1/33 s with friction 4 turns 100 into about 75.8.
                Vector3 velSave2D = new(InOutVelocity.X, 0, InOutVelocity.Z);
                if (velSave2D != Vector3.Zero)
                {
                    float remainingTime = InDeltaTime;
                    Vector3 velSave = InOutVelocity;

                    Vector3 stopVel = Vector3.Zero;
                    while (remainingTime > 0)
                    {
                        float deltaTime = remainingTime > MAX_FRICTION_TIME_STEP ? MAX_FRICTION_TIME_STEP : remainingTime;
                        InOutVelocity -= 2 * InOutVelocity * deltaTime * blockFriction;
                        if (Vector3.Dot(InOutVelocity, velSave) > 0)
                            stopVel += deltaTime * InOutVelocity / InDeltaTime;
                        remainingTime -= deltaTime;
                    }

                    InOutVelocity = stopVel;
                    if (Vector3.Dot(velSave, InOutVelocity) < 0)
                        InOutVelocity = Vector3.Zero;
                }
            }
        }
        protected override void ModifyAcceleration(ref Vector3 InOutAcceleration)
        {
            InOutAcceleration *= HumanComponent!.OwnerPawn.AccelRate;
        }
        /// <summary>
        /// Chooses run, walk or crouch from the flags each step, then jumps only if this instance
        /// is still current. Leaving crouch is refused while a standing box would hit blocks; the
        /// pawn stays crouched and no jump is attempted.
        /// </summary>
        protected virtual void CheckMode(EHumanMoveFlags InMoveFlags)
        {
            bool crouched = InMoveFlags.HasFlag(EHumanMoveFlags.Crouch);
            bool walk = InMoveFlags.HasFlag(EHumanMoveFlags.Walk);

            if (HumanComponent!.Mode == HumanComponent.CrouchMode && !crouched)
            {
                // Starts at the crouched pawn's minimum corner with standing size, testing the
                // space a standing pawn would take above the same feet.
                BoundingBox stoodBox = new(HumanComponent.OwnerPawn.RepPosition - HumanComponent.OwnerPawn.Scale * 0.5f, HumanPawn.NormalScale);
                if (SharedCore.World.IsIntersectingBlocks(stoodBox))
                    return;
            }

            if (!walk && !crouched)
            {
                HumanComponent.Mode = HumanComponent.RunMode;
            }
            else
            {
                HumanComponent.Mode = walk ? HumanComponent.WalkMode : HumanComponent.CrouchMode;
            }

            if (HumanComponent.Mode == this && InMoveFlags.HasFlag(EHumanMoveFlags.Jump))
                Jump();
        }
        /// <summary>
        /// JumpHeight is written directly as upward speed; fall mode takes over and its Begin
        /// clears the base.
        /// </summary>
        protected virtual void Jump()
        {
            HumanPawn pawn = HumanComponent!.OwnerPawn;

            pawn.PlayOwnedSound(pawn.JumpSoundName);
            pawn.Velocity.Y = pawn.JumpHeight;
            HumanComponent!.Mode = HumanComponent.FallMode;
        }
        /// <summary>
        /// Collects blocks in a box under the pawn, as wide as the pawn and MaxStepHeight plus 0.02
        /// deep, nearest centre first. It widens the ranges to cover every block found and returns
        /// an empty list when no world is loaded.
        /// </summary>
        protected virtual List<Block> GetBaseBlockList(ref Vector2 InOutXRange, ref Vector2 InOutZRange)
        {
            List<Block> retVal = new();
            if (SharedCore.World == null || !SharedCore.World.IsLoaded)
                return retVal;

            HumanPawn pawn = HumanComponent!.OwnerPawn;
            Vector3 boxSize = new(pawn.Scale.X, HumanComponent.MaxStepHeight + 0.02f, pawn.Scale.Z);
            // The box's top lies SMALL_DISTANCE under the feet, which matches the gap
            // AdjustPositionToBase leaves above the base top.
            BoundingBox baseBox = new(pawn.RepPosition - pawn.Scale * 0.5f - Vector3.UnitY * (boxSize.Y + Actor.SMALL_DISTANCE), boxSize);
            List<NearBlockInfo> nbs = SharedCore.World.GetIntersectingBlocks(baseBox, true, false);
            nbs.Sort(CompareBlockDistance);

            foreach (NearBlockInfo nb in nbs)
            {
                retVal.Add(nb.Block);

                BlockPosition nbPos = SharedCore.World.GetBlockPos(nb.Block.Position);
                AdjustBaseRanges(nb.Block, ref nbPos, ref InOutXRange, ref InOutZRange);
            }

            return retVal;
        }
        protected virtual int CompareBlockDistance(NearBlockInfo InNBI1, NearBlockInfo InNBI2)
        {
            // Adds half a block to each box minimum to reach block centres; the shift halves as an
            // integer, e.g. 32 gives 16.
            Vector3 plus = Vector3.One * (SharedCore.World.BlockSize >> 1);
            float dist1 = (HumanComponent!.OwnerPawn.RepPosition - (InNBI1.Box.Min + plus)).Length();
            float dist2 = (HumanComponent.OwnerPawn.RepPosition - (InNBI2.Box.Min + plus)).Length();

            if (dist1 < dist2)
                return -1;
            if (dist1 > dist2)
                return 1;
            return 0;
        }
        /// <summary>
        /// Keeps the current base while it is still among the blocks below, so it does not flicker
        /// between equally near blocks; otherwise takes the nearest. With none found, only modes
        /// allowed to drop off ledges switch to fall here. Returns whether a base exists.
        /// </summary>
        protected virtual bool CheckBase(ref Vector2 InOutXRange, ref Vector2 InOutZRange)
        {
            // Ranges start inverted so the first block sets both ends.
            InOutXRange = InOutZRange = new(float.MaxValue, float.MinValue);

            HumanComponent!._BaseBlockList = GetBaseBlockList(ref InOutXRange, ref InOutZRange);
            if (HumanComponent.BaseBlock != null && HumanComponent._BaseBlockList.IndexOf(HumanComponent.BaseBlock) != -1)
                return true;

            if (HumanComponent._BaseBlockList.Count > 0)
            {
                HumanComponent.BaseBlock = HumanComponent._BaseBlockList[0];
                return true;
            }

            if (CanLedgeDrop)
            {
                HumanComponent.Mode = HumanComponent.FallMode;
            }
            return false;
        }
        /// <summary>
        /// For modes that cannot drop off ledges, clamps the pawn's centre so its box overlaps the
        /// base span by SMALL_DISTANCE. E.g. a base span of X 0 to 64 with pawn width 32 keeps the
        /// centre between about -16 and 80.
        /// </summary>
        protected virtual void CheckLedge(ref Vector2 InXRange, ref Vector2 InZRange)
        {
            if (CanLedgeDrop || HumanComponent!.BaseBlock == null || HumanComponent._BaseBlockList == null || HumanComponent._BaseBlockList.Count == 0)
                return;

            HumanPawn pawn = HumanComponent.OwnerPawn;
            Vector3 pos = pawn.RootComponent!.RepPosition;

            pos.X = Math.Max(InXRange.X - pawn.Scale.X * 0.5f + Actor.SMALL_DISTANCE, Math.Min(InXRange.Y + pawn.Scale.X * 0.5f - Actor.SMALL_DISTANCE, pos.X));
            pos.Z = Math.Max(InZRange.X - pawn.Scale.Z * 0.5f + Actor.SMALL_DISTANCE, Math.Min(InZRange.Y + pawn.Scale.Z * 0.5f - Actor.SMALL_DISTANCE, pos.Z));
            pawn.RootComponent.SetPosition(pos);
        }
        /// <summary>
        /// Adds horizontal distance moved this step and plays a footstep every STEP_DISTANCE units,
        /// keeping the remainder; e.g. 100 then 50 units gives 150, one sound and 22 carried over.
        /// </summary>
        protected virtual void CheckStep(ref Vector3 InLastPos)
        {
            Vector3 diffPos = HumanComponent!.OwnerPawn.RepPosition - InLastPos;
            diffPos.Y = 0;

            if (diffPos == Vector3.Zero)
                return;

            _TrackedMoveDistance += diffPos.Length();
            if (_TrackedMoveDistance >= STEP_DISTANCE)
            {
                _TrackedMoveDistance -= STEP_DISTANCE;
                HumanComponent.Step();
            }
        }
        /// <summary>
        /// Converts a grid position to the block's world span and widens the ranges to include it;
        /// e.g. grid X 3 with block size 32 spans 96 to 128.
        /// </summary>
        protected virtual void AdjustBaseRanges(Block InBlock, ref BlockPosition InBlockPos, ref Vector2 InOutXRange, ref Vector2 InOutZRange)
        {
            uint blockSize = SharedCore.World.BlockSize;
            var minmaxX = new Vector2(InBlockPos.X * blockSize, (InBlockPos.X + 1) * blockSize);
            var minmaxZ = new Vector2(InBlockPos.Z * blockSize, (InBlockPos.Z + 1) * blockSize);
            if (minmaxX.X < InOutXRange.X)
                InOutXRange.X = minmaxX.X;
            if (minmaxZ.X < InOutZRange.X)
                InOutZRange.X = minmaxZ.X;
            if (minmaxX.Y > InOutXRange.Y)
                InOutXRange.Y = minmaxX.Y;
            if (minmaxZ.Y > InOutZRange.Y)
                InOutZRange.Y = minmaxZ.Y;
        }
        /// <summary>
        /// Sets the pawn's feet SMALL_DISTANCE above the base block's top, keeping X and Z; skipped
        /// when that spot overlaps blocks.
        /// </summary>
        protected virtual void AdjustPositionToBase()
        {
            SceneComponent comp = HumanComponent!.OwnerPawn.RootComponent;
            Vector3 pos = HumanComponent.OwnerPawn.RepPosition;
            float newPosY = (SharedCore.World.GetBlockPos(HumanComponent.BaseBlock!.Position).Y + 1) * SharedCore.World.BlockSize + HumanComponent.OwnerPawn.Scale.Y * 0.5f + Actor.SMALL_DISTANCE; // diff for floating point errors

            Vector3 newPos = new(pos.X, newPosY, pos.Z);
            if (SharedCore.World.IsIntersectingBlocks(comp.GetBoundingBox(newPos))) // prevents flickering
                return;

            comp.SetPosition(newPos);
        }
    }

    /// <summary>
    /// Run behaviour with speed scaled by WalkSpeedMultiplier, no ledge drops and no footstep
    /// sounds.
    /// </summary>
    protected class WalkMovement : RunMovement
    {
        public override bool CanLedgeDrop => false;

        public WalkMovement(MovementComponent InComponent) : base(InComponent)
        { }

        public override void Begin()
        {
            base.Begin();
            // Scales the value RunMovement.Begin has just reset, so the multiplier applies once
            // per entry.
            MaxSpeed2D *= HumanComponent!.OwnerPawn.WalkSpeedMultiplier;
        }
        protected override void CheckStep(ref Vector3 InLastPos)
        {
            // do nothing - we never play step sounds while walking
        }
    }

    #endregion
}
