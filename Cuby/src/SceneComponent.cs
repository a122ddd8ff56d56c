/*
 * Keeps an actor component's replicated position and rotation, moves it through the block world
 * with swept-box collision, and tracks which actors and blocks it touches. On the server, and for
 * teleports, SetPosition and SetRotation write the transform at once. Otherwise, clients queue new
 * values as interpolation targets, timed by stopwatches and played back each ClientTick by
 * ProcessTargets. ProcessMove asks GetFirstCollision for the earliest hit by gathering candidate
 * blocks over the whole move and sweeping the box against each. HandleCollision then moves to the
 * contact point, notifies the actor and slides along walls. Created must run before the target and
 * touch lists are used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
  public abstract class SceneComponent : ActorComponent
  {
    /// <summary>
    /// Upper limit, in seconds, on the gap recorded between targets of a component with no
    /// NetOwner. Targets queued for owned components have no limit.
    /// </summary>
    private const float INTERPOLATION_MAX_NET_SECONDS = 0.1f;
    /// <summary>
    /// When queued target time is ahead of elapsed time by more than this, playback speeds up.
    /// </summary>
    private const float INTERPOLATION_CATCH_UP_THRESHOLD = 0.05f;
    /// <summary>
    /// Elapsed time is scaled by this during catch-up, so 0.02 s is played as 0.03 s.
    /// </summary>
    private const float INTERPOLATION_CATCH_UP_MULTIPLIER = 1.5f;

    /// <summary>
    /// Sent reliably to every connection except NetOwner (see PosRotReplication), and applied on
    /// arrival by OnRepPosition.
    /// </summary>
    [NetVariable(SendType=ENetSendType.Reliable, ConditionMethod="PosRotReplication", RepNotify="OnRepPosition")]
    public Vector3 RepPosition { get; private set; }
    [NetVariable(SendType=ENetSendType.Reliable, ConditionMethod="PosRotReplication", RepNotify="OnRepRotation")]
    public Quaternion RepRotation { get; private set; }

    /// <summary>
    /// True only on the server, and only when the owning actor is itself owner-only replicated.
    /// </summary>
    public override bool IsOnlyOwnerReplicated
    {
      get
      {
        return IsServer && OwnerActor != null && OwnerActor.IsOnlyOwnerReplicated;
      }
    }
    public List<Actor> TouchingActors { get; private set; }
    public List<NearBlockInfo> TouchingBlocks { get; private set; }
    public Transform Transform { get { return _Transform; } }

    /// <summary>
    /// A struct field, so the ref arguments below write straight into the stored position and
    /// rotation.
    /// </summary>
    private Transform _Transform;
    /// <summary>
    /// The target timers measure the time between incoming targets. The process timers measure the
    /// time between playback runs.
    /// </summary>
    private Stopwatch _PositionTargetTimer;
    private Stopwatch _RotationTargetTimer;
    private Stopwatch _PositionProcessTimer;
    private Stopwatch _RotationProcessTimer;
    /// <summary>
    /// First-in, first-out queues. Each entry holds a value and the seconds to reach it from the
    /// entry before.
    /// </summary>
    private List<InterpolationTarget<Vector3>> _PositionTargetList;
    private List<InterpolationTarget<Quaternion>> _RotationTargetList;

    public override void PostTickPhysics()
    {
      base.PostTickPhysics();

      // A client with a NetOwner queues RepPosition after each physics tick, so its transform
      // eases toward the simulated position.
      if(IsClient && NetOwner != null)
      {
        AddInterpolationTarget(_PositionTargetList, RepPosition, ref _PositionTargetTimer, ref _Transform.Position);
      }
    }

    /// <summary>
    /// Gets a bounding box taking into account the scale
    /// </summary>
    /// <returns></returns>
    public virtual BoundingBox GetBoundingBox()
    {
      // The corner is half the scale below RepPosition on each axis, and the scale is passed as
      // the second argument. Position (2,0,2) with scale (1,2,1) gives a corner of (1.5,-1,1.5).
      // The box follows RepPosition, not the drawn transform.
      return new BoundingBox(RepPosition - _Transform.Scale * 0.5f, _Transform.Scale);
    }
    /// <summary>
    /// Gets a bounding box taking into account the scale and a custom position
    /// </summary>
    /// <param name="InPosition">The area to get the bouding box of</param>
    /// <returns></returns>
    public virtual BoundingBox GetBoundingBox(Vector3 InPosition)
    {
      return new BoundingBox(InPosition - _Transform.Scale * 0.5f, _Transform.Scale);
    }
    /// <summary>
    /// Gets a bounding box taking into account a custom scale and a custom position
    /// </summary>
    /// <param name="InPosition">The area to get the bouding box of</param>
    /// <param name="InNewScale">The new scale</param>
    /// <returns></returns>
    public virtual BoundingBox GetBoundingBox(Vector3 InPosition, Vector3 InNewScale)
    {
      return new BoundingBox(InPosition - InNewScale * 0.5f, InNewScale);
    }

    /// <summary>
    /// Adds an amount to the current position using physics and collisions
    /// </summary>
    /// <param name="InMove">The amount to move</param>
    /// <param name="InIsRecursiveCall">Which iteration of the call it is</param>
    public virtual void ProcessMove(Vector3 InMove, bool InIsRecursiveCall = false)
    {
      // This also ends the slide recursion in HandleCollision once nothing is left to move.
      if(InMove == Vector3.Zero)
        return;

      CollisionInfo Collision = GetFirstCollision(InMove);
      HandleCollision(Collision, InMove);
    }
    /// <summary>
    /// Updates a list of Actors that are touching this component
    /// </summary>
    public virtual void UpdateTouchingActors()
    {
      // Works out the difference between the old and new overlap sets. It sends UnTouch both ways
      // to actors that left and Touch both ways to new ones, then stores the new list.
      // TouchingActors is null unless Created ran with a NetOwner, and then the method returns
      // early.
      if(SharedCore.World == null || !SharedCore.World.IsLoaded)
        return;
      if(OwnerActor == null || TouchingActors == null)
        return;
      if(OwnerActor.NoCollision)
      {
        // With NoCollision the list is emptied without any UnTouch calls.
        TouchingActors.Clear();
        return;
      }

      BoundingBox ComponentBox = GetBoundingBox();
      List<Actor> Actors = SharedCore.World.GetIntersectingActors(ComponentBox, OwnerActor);

      foreach(Actor TouchingActor in TouchingActors)
      {
        if(!Actors.Contains(TouchingActor))
        {
          OwnerActor.UnTouch(TouchingActor);
          TouchingActor.UnTouch(OwnerActor);
        }
      }
      foreach(Actor Actor in Actors)
      {
        if(!TouchingActors.Contains(Actor))
        {
          OwnerActor.Touch(Actor);
          Actor.Touch(OwnerActor);
        }
      }

      // The old list is cleared, then replaced by the list the world returned.
      TouchingActors.Clear();
      TouchingActors = Actors;
    }
    /// <summary>
    /// Updates a list of blocks that are touching this component
    /// </summary>
    public virtual void UpdateTouchingBlocks(bool InWasTeleported)
    {
      // Does the same as UpdateTouchingActors, but matches entries by their Block. If a block's
      // Touch or UnTouch returns false, the method returns before storing BlockInfos. The
      // unprocessed differences are then found again on the next call.
      if(SharedCore.World == null || !SharedCore.World.IsLoaded)
        return;
      if(TouchingBlocks == null)
        return;
      if(OwnerActor.NoCollision)
      {
        TouchingBlocks.Clear();
        return;
      }

      BoundingBox ComponentBox = GetBoundingBox();
      List<NearBlockInfo> BlockInfos = SharedCore.World.GetIntersectingBlocks(ComponentBox);

      foreach(NearBlockInfo Block in TouchingBlocks)
      {
        if(BlockInfos.Any(X => X.Block == Block.Block))
          continue;
        if(!Block.Block.UnTouch(OwnerActor, InWasTeleported))
          return;
      }
      foreach(NearBlockInfo NewBlock in BlockInfos)
      {
        if(TouchingBlocks.Any(X => X.Block == NewBlock.Block))
          continue;
        if(!NewBlock.Block.Touch(OwnerActor, InWasTeleported))
          return;
      }

      TouchingBlocks.Clear();
      TouchingBlocks = BlockInfos;
    }

    /// <summary>
    /// Resets the timers and clears the lists used for position and rotation interpolation
    /// </summary>
    public void ResetInterpolation()
    {
      // Stopwatch.Reset stops the timers. The next AddInterpolationTarget then sees them stopped
      // and snaps to the new value instead of queueing it.
      _PositionTargetTimer?.Reset();
      _RotationTargetTimer?.Reset();
      // The lists are not null-checked, so Created must have run.
      _PositionTargetList.Clear();
      _RotationTargetList.Clear();
    }

    /// <summary>
    /// Sets the position for the component
    /// </summary>
    /// <param name="InPosition">The new position</param>
    /// <param name="InIsTeleport">Is this a normal move or a teleport?</param>
    public void SetPosition(Vector3 InPosition, bool InIsTeleport = false)
    {
      // RepPosition is always updated. Server and teleport calls also write the transform. A
      // client without a NetOwner queues a target. A client with a NetOwner leaves the transform
      // to PostTickPhysics.
      RepPosition = InPosition;
      if(IsServer | InIsTeleport)
      {
        _Transform.Position = InPosition;
        return;
      }
      if(NetOwner == null)
      { AddInterpolationTarget(_PositionTargetList, RepPosition, ref _PositionTargetTimer, ref _Transform.Position); }
    }
    /// <summary>
    /// Sets the rotation for the component
    /// </summary>
    /// <param name="InRotation">The new rotation</param>
    /// <param name="InIsTeleport">Is this a normal move or a teleport?</param>
    public void SetRotation(Quaternion InRotation, bool InIsTeleport)
    {
      RepRotation = InRotation;
      if(IsServer | InIsTeleport)
      {
        _Transform.Rotation = InRotation;
        return;
      }
      if(NetOwner == null)
      { AddInterpolationTarget(_RotationTargetList, RepRotation, ref _RotationTargetTimer, ref _Transform.Rotation); }
    }
    /// <summary>
    /// Sets the rotation for the component via yaw and pitch in radians
    /// </summary>
    /// <param name="InYaw">The new yaw</param>
    /// <param name="InPitch">The new pitch</param>
    public void SetRotation(float InYaw, float InPitch)
    {
      Quaternion QuatYaw = Quaternion.CreateFromAxisAngle(Vector3.UnitY, InYaw);
      Quaternion QuatPitch = Quaternion.CreateFromAxisAngle(Vector3.UnitX, InPitch);

      // Always applied as a teleport, so the transform changes at once.
      SetRotation(QuatPitch * QuatYaw, true);
    }
    /// <summary>
    /// Sets the scale for the component
    /// </summary>
    /// <param name="InScale">The new scale</param>
    public void SetScale(Vector3 InScale)
    { _Transform.Scale = InScale; }
    /// <summary>
    /// Sets the scale for the component
    /// </summary>
    /// <param name="InScale">The new scale</param>
    public void SetScale(float InScale)
    { _Transform.Scale = new Vector3(InScale); }

    protected SceneComponent()
      : base()
    { }
    protected SceneComponent(Vector3 InPosition, Quaternion InRotation)
      : this()
    {
      // Goes through the teleport path, so the transform and the replicated values start out
      // equal.
      SetPosition(InPosition, true);
      SetRotation(InRotation, true);
    }

    protected override void Created()
    {
      base.Created();

      // ProcessTargets checks these lists for null. ResetInterpolation does not.
      _PositionTargetList = new List<InterpolationTarget<Vector3>>();
      _RotationTargetList = new List<InterpolationTarget<Quaternion>>();

      // Only components with a NetOwner get touch lists. For the rest, the touch updates return
      // early.
      if(NetOwner != null)
      {
        TouchingActors = new List<Actor>();
        TouchingBlocks = new List<NearBlockInfo>();
      }

      // Clients start the transform at the replicated values.
      if(IsClient)
      {
        _Transform.Position = RepPosition;
        _Transform.Rotation = RepRotation;
      }
    }
    /// <summary>
    /// Gets info on the first collision the move would generate
    /// </summary>
    /// <param name="InMove">The amount the component would move this tick</param>
    /// <returns>Null if there is no collision</returns>
    protected virtual CollisionInfo GetFirstCollision(Vector3 InMove)
    {
      // Returning null here makes HandleCollision simply move by the full amount.
      if(SharedCore.World == null || !SharedCore.World.IsLoaded || OwnerActor.NoCollision)
        return null;

      BoundingBox MoveBox = GetBoundingBox();
      BoundingBox FinalMoveBox = GetBoundingBox(RepPosition + InMove);
      // Built from the start and end boxes, so the block query covers the whole path of the move.
      BoundingBox BroadMoveBox = new BoundingBox(MoveBox, FinalMoveBox);
      List<NearBlockInfo> BroadBlocks = BroadPhase(BroadMoveBox);
      CollisionInfo Collision = NarrowPhase(BroadBlocks, MoveBox, ref InMove);
      return Collision;
    }
    /// <summary>
    /// Handles telling the component's Actor about what it collided with, etc
    /// </summary>
    /// <param name="InMove">The amount the component moved this tick</param>
    /// <param name="InCollision">Collision info or null if there isn't a collision</param>
    protected virtual void HandleCollision(CollisionInfo InCollision, Vector3 InMove)
    {
      Vector3 NewPos = RepPosition + InMove;

      if(InCollision == null)
      {
        SetPosition(NewPos, false);
        return;
      }

      // The face index set by SweepBlock selects the normal of the face that was hit.
      Vector3 CollisionNormal = Block.Normals[InCollision.FaceIndex];

      // Written to RepPosition directly rather than through SetPosition, so the transform is not
      // touched here. It moves the hit fraction of the move, then 0.01 along the normal: a move of
      // length 1 with Time 0.4 advances 0.4 plus the push-off.
      RepPosition += InMove * InCollision.Time + CollisionNormal * 0.01f;

      // A floor hit ends the move, and the rest of the motion is dropped.
      if (InCollision.FaceIndex == (byte)ENeighborFaceIndex.Up)
      {
        OwnerActor.HitFloor(InCollision.Block, CollisionNormal);
        return;
      }

      OwnerActor.HitWall(InCollision.Block, CollisionNormal);

      // Removes the part of the move along the normal. With normal (1,0,0) and move (-2,0,3), the
      // dot with the negated normal is 2, so the slide is (0,0,3).
      Vector3 Slide = InMove + CollisionNormal * Vector3.Dot(InMove, -CollisionNormal);
      // Only the unused fraction of the move is slid. The recursion stops on a zero move or a
      // floor hit.
      float RemainingTime = 1.0f - InCollision.Time;
      ProcessMove(Slide * RemainingTime, true);
    }

    /// <summary>
    /// Determines if sending replication of position and rotation should occur
    /// </summary>
    /// <param name="InReceiver">The client to check</param>
    /// <returns>True if position and rotation should be replicated to InReceiver</returns>
    protected virtual bool PosRotReplication(NetConnection InReceiver)
    {
      // Every connection receives position and rotation except the owning one.
      return InReceiver != NetOwner;
    }
    protected void OnRepPosition(object InLastValue)
    {
      // The teleport flag is true when there is a NetOwner, so owned components snap to the value.
      // Others go through SetPosition's queue.
      SetPosition(RepPosition, NetOwner != null);
    }
    protected void OnRepRotation(object InLastValue)
    {
      SetRotation(RepRotation, NetOwner != null);
    }

    protected override void ClientTick(float InDeltaTime)
    {
      base.ClientTick(InDeltaTime);
      ProcessTargets();
    }

    /// <summary>
    /// While the timer is stopped (first call or after ResetInterpolation), or when the value has
    /// not changed, the value is written directly. Otherwise a target is queued with the time since
    /// the previous target. For no NetOwner that time is capped, so updates 0.25 s apart are queued
    /// as 0.1 s. The timer restarts in every case.
    /// </summary>
    private void AddInterpolationTarget<T>(List<InterpolationTarget<T>> InTargetList, T InNewTarget, ref Stopwatch InOutTargetTimer, ref T InOutSetup) where T : IEquatable<T>
    {
      if(InOutTargetTimer == null)
        InOutTargetTimer = new Stopwatch();

      if(!InOutTargetTimer.IsRunning || InOutSetup.Equals(InNewTarget))
      {
        InOutSetup = InNewTarget;
      }
      else
      {
        InTargetList.Add(new InterpolationTarget<T>(InNewTarget, Math.Min((float)InOutTargetTimer.Elapsed.TotalSeconds, NetOwner == null ? INTERPOLATION_MAX_NET_SECONDS : float.MaxValue)));
      }
      InOutTargetTimer.Restart();
    }
    private void ProcessTargets()
    {
      if(_PositionTargetList != null)
        ProcessTargetList(_PositionTargetList, ref _PositionProcessTimer, Vector3.Lerp, ref _Transform.Position);
      if(_RotationTargetList != null)
        ProcessTargetList(_RotationTargetList, ref _RotationProcessTimer, Quaternion.Lerp, ref _Transform.Rotation);
    }
    /// <summary>
    /// Plays the time since the last call through the queue. Targets that fit fully are reached and
    /// removed, and the first one that does not is reached in part by lerp. With targets [0.05,
    /// 0.05] and 0.07 s elapsed, the first is reached with 0.02 left. The value then sits 40% of
    /// the way to the second target, whose Seconds drops by 0.02. On the first call, or with an
    /// empty queue, it only restarts the timer.
    /// </summary>
    private void ProcessTargetList<T>(List<InterpolationTarget<T>> InTargetList, ref Stopwatch InOutProcessTimer, Func<T, T, float, T> InLerpFunc, ref T InOutVar) where T : IEquatable<T>
    {
      if(InOutProcessTimer == null)
        InOutProcessTimer = new Stopwatch();

      if(!InOutProcessTimer.IsRunning || InTargetList.Count <= 0)
      {
        InOutProcessTimer.Restart();
        return;
      }

      T LastTarget = InOutVar;
      float LeftoverTime, TimeToProcess;
      LeftoverTime = (float)InOutProcessTimer.Elapsed.TotalSeconds;
      TimeToProcess = 0.0f;

      foreach(InterpolationTarget<T> Target in InTargetList)
      { TimeToProcess += Target.Seconds; }
      // A queue of 0.2 s after 0.02 s elapsed is 0.18 ahead, above the threshold, so 0.03 s is
      // played instead.
      if(TimeToProcess - LeftoverTime > INTERPOLATION_CATCH_UP_THRESHOLD)
      { LeftoverTime *= INTERPOLATION_CATCH_UP_MULTIPLIER; }

      while(InTargetList.Count > 0)
      {
        InterpolationTarget<T> Target = InTargetList[0];
        // The comparison is strict, so a target equal to the leftover time goes to the lerp branch
        // with p = 1.
        if(Target.Seconds < LeftoverTime)
        {
          LastTarget = Target.Target;
          InOutVar = LastTarget;
          LeftoverTime -= Target.Seconds;
          InTargetList.RemoveAt(0);
        }
        else
        {
          float p = LeftoverTime / Target.Seconds;
          // Lerps from the last reached value. The next call starts from the current value, so the
          // partial progress carries on.
          InOutVar = InLerpFunc.Invoke(LastTarget, Target.Target, p);
          Target.Seconds -= LeftoverTime;
          break;
        }
      }

      InOutProcessTimer.Restart();
    }

    private List<NearBlockInfo> BroadPhase(BoundingBox InMoveBox)
    {
      List<NearBlockInfo> Blocks = SharedCore.World.GetIntersectingBlocks(InMoveBox, true);

      return Blocks;
    }
    
    /// <summary>
    /// Keeps the hit with the smallest Time. Because the test is "not later", a tie replaces the
    /// earlier one, so the last block checked wins. Block is filled in on the kept result.
    /// </summary>
    private CollisionInfo NarrowPhase(List<NearBlockInfo> InNarrowBlocks, BoundingBox InActorBox, ref Vector3 InMove)
    {
      CollisionInfo Collision = null;

      foreach(NearBlockInfo BlockInfo in InNarrowBlocks)
      {
        CollisionInfo TempInfo;
        if(SweepBlock(InActorBox, BlockInfo.Box, ref InMove, out TempInfo))
        {
          if (Collision == null || !(TempInfo.Time > Collision.Time))
          {
            Collision = TempInfo;
            Collision.Block = BlockInfo.Block;
          }
        }
      }
      return Collision;
    }
    /// <summary>
    /// A swept box test. Each axis returns false early when the block lies wholly on a side the
    /// move does not head toward. Per-axis entry and exit distances, divided by the move, give
    /// fractions of the move. Axes without movement get float.MinValue and float.MaxValue so they
    /// never limit the result. A hit needs the latest entry to be no later than the earliest exit,
    /// and to fall within 0 to 1.
    /// </summary>
    private bool SweepBlock(BoundingBox InPlayerBox, BoundingBox InBlockBox, ref Vector3 InMove, out CollisionInfo OutCollision)
    {
      Vector3 EntryDistance = new Vector3(float.MinValue, float.MinValue, float.MinValue);
      Vector3 ExitDistance = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
      OutCollision = null;

      if(InMove.X <= 0.0f && InBlockBox.Min.X >= InPlayerBox.Max.X)
        return false;
      if(InMove.X >= 0.0f && InBlockBox.Max.X <= InPlayerBox.Min.X)
        return false;
      if(InMove.Y <= 0.0f && InBlockBox.Min.Y >= InPlayerBox.Max.Y)
        return false;
      if(InMove.Y >= 0.0f && InBlockBox.Max.Y <= InPlayerBox.Min.Y)
        return false;
      if(InMove.Z <= 0.0f && InBlockBox.Min.Z >= InPlayerBox.Max.Z)
        return false;
      if(InMove.Z >= 0.0f && InBlockBox.Max.Z <= InPlayerBox.Min.Z)
        return false;

      if(InMove.X >= 0.0f)
      {
        EntryDistance.X = InBlockBox.Min.X - InPlayerBox.Max.X;
        ExitDistance.X = InBlockBox.Max.X - InPlayerBox.Min.X;
      }
      else
      {
        EntryDistance.X = InBlockBox.Max.X - InPlayerBox.Min.X;
        ExitDistance.X = InBlockBox.Min.X - InPlayerBox.Max.X;
      }
      if(InMove.Y >= 0.0f)
      {
        EntryDistance.Y = InBlockBox.Min.Y - InPlayerBox.Max.Y;
        ExitDistance.Y = InBlockBox.Max.Y - InPlayerBox.Min.Y;
      }
      else
      {
        EntryDistance.Y = InBlockBox.Max.Y - InPlayerBox.Min.Y;
        ExitDistance.Y = InBlockBox.Min.Y - InPlayerBox.Max.Y;
      }
      if(InMove.Z >= 0.0f)
      {
        EntryDistance.Z = InBlockBox.Min.Z - InPlayerBox.Max.Z;
        ExitDistance.Z = InBlockBox.Max.Z - InPlayerBox.Min.Z;
      }
      else
      {
        EntryDistance.Z = InBlockBox.Max.Z - InPlayerBox.Min.Z;
        ExitDistance.Z = InBlockBox.Min.Z - InPlayerBox.Max.Z;
      }

      Vector3 EntryTime = new Vector3(InMove.X != 0.0f ? EntryDistance.X / InMove.X : float.MinValue, InMove.Y != 0.0f ? EntryDistance.Y / InMove.Y : float.MinValue, InMove.Z != 0.0f ? EntryDistance.Z / InMove.Z : float.MinValue);
      Vector3 ExitTime = new Vector3(InMove.X != 0.0f ? ExitDistance.X / InMove.X : float.MaxValue, InMove.Y != 0.0f ? ExitDistance.Y / InMove.Y : float.MaxValue, InMove.Z != 0.0f ? ExitDistance.Z / InMove.Z : float.MaxValue);

      // For a player box from x -1 to 0 and a block from 0.5 to 1.5, a move of x = 1 gives entry
      // 0.5 and exit 2.5. The unmoving axes are MinValue, so Time is 0.5.
      float EntryTimeMax = Math.Max(EntryTime.X, Math.Max(EntryTime.Y, EntryTime.Z));
      float ExitTimeMin = Math.Min(ExitTime.X, Math.Min(ExitTime.Y, ExitTime.Z));

      if(EntryTimeMax > ExitTimeMin || EntryTimeMax < 0.0f || EntryTimeMax > 1.0f)
        return false;

      int Index = 0;

      // The axis that is entered last names the face. Ties prefer X, then Y, then Z, and a
      // positive move hits the near side (Left, Down, Front).
      if (EntryTimeMax == EntryTime.X)
        Index = InMove.X > 0.0f ? (int)ENeighborFaceIndex.Left : (int)ENeighborFaceIndex.Right;
      else if (EntryTimeMax == EntryTime.Y)
        Index = InMove.Y > 0.0f ? (int)ENeighborFaceIndex.Down : (int)ENeighborFaceIndex.Up;
      else
        Index = InMove.Z > 0.0f ? (int)ENeighborFaceIndex.Front : (int)ENeighborFaceIndex.Back;

      Vector3 Normal = Block.Normals[Index];
      // The block's min corner plus half a BlockSize on each axis, then half a BlockSize along the
      // normal. The Plane built from it has D = -dot(N, point), so the point lies on the plane.
      Vector3 PlanePoint = InBlockBox.Min + Vector3.One * SharedCore.World.BlockSize * 0.5f + Normal * SharedCore.World.BlockSize * 0.5f;
      OutCollision = new CollisionInfo();
      // Measured from RepPosition, not from the box corner.
      OutCollision.CollisionPoint = RepPosition + InMove * EntryTimeMax;
      OutCollision.SlidingPlane = new Plane(Normal, Vector3.Dot(-Normal, PlanePoint));
      OutCollision.FaceIndex = (byte)Index;
      OutCollision.Time = EntryTimeMax;

      return true;
    }
  }
}
