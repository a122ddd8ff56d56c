/*
 * Base game object on top of networked replication: it passes tick, physics and world-loaded calls
 * to its components, moves itself under gravity on the server, and plays sounds on clients or
 * sends them from the server to players. Static tracing walks a ray through the block grid and
 * then, unless limited to the world, tests every registered actor, keeping the nearest hit in one
 * shared TraceResult. Created registers the actor in SharedCore.Actors and Destroyed removes it.
 * Position, Rotation and Scale read through RootComponent, which servers build locally and
 * replicating clients receive through OnRootComponentRep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public abstract class Actor : NetObject, ICubyConfigClass
	{
		public const float GRAVITY = 1045.0f;
		public const float PHYSICS_FPS = 60.0f;
		/// <summary>
		/// One physics step at 60 per second is 1/60, about 0.0167 seconds.
		/// </summary>
		public const float PHYSICS_TICK_TIME = 1 / PHYSICS_FPS;
		public const float MAX_FALL_SPEED = 2256.0f;
		public const float MIN_VELOCITY_2D_TRESHOLD = 10.0f;
		public const float SMALL_DISTANCE = 0.01f;
		/// <summary>
		/// Same as the overload below, with no actor excluded from the trace.
		/// </summary>
		public static TraceResult Trace(ref Vector3 InStart, ref Vector3 InEnd, ETraceFlags InFlags)
		{
			return Trace(null, ref InStart, ref InEnd, InFlags);
		}
		/// <summary>
		/// Returns null when start and end coincide or when nothing is hit short of the segment
		/// length. The result starts with that full length as its distance, and later tests only
		/// replace it with hits that are not farther away, so an actor hit at the same distance as
		/// a block wins.
		/// </summary>
		public static TraceResult Trace(Actor InActorToIgnore, ref Vector3 InStart, ref Vector3 InEnd, ETraceFlags InFlags)
		{
			Vector3 delta = InEnd - InStart;
			if (delta == Vector3.Zero)
			{
				return null;
			}
			float length = delta.Length();
			Ray ray = new Ray(InStart, delta);
			BoundingBox boundingBox = BoundingBox.FromPoints(InStart, InEnd);
			TraceResult result = new TraceResult(length);
			TraceBlocks(result, ray, length, InFlags);
			// OnlyWorld limits the trace to blocks and leaves actors out.
			if (!InFlags.HasFlag(ETraceFlags.OnlyWorld))
			{
				TraceActors(result, ray, SharedCore.Actors, InActorToIgnore, InFlags);
			}
			if (result.Distance < length)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Caches loaded sounds by file name and creates the dictionary on first use. It returns
		/// null for a missing file or a failed load, and because failures are not cached, a later
		/// call tries to load that file again.
		/// </summary>
		private static Sound LoadSound(string InSoundName)
		{
			if (_Sounds == null)
			{
				_Sounds = new Dictionary<string, Sound>();
			}
			Sound sound;
			if (_Sounds.TryGetValue(InSoundName, out sound))
			{
				return sound;
			}
			if (File.Exists(InSoundName))
			{
				sound = GameCore.AudioManager.LoadSound(InSoundName, 32, ESampleLoadFlags.Stream | ESampleLoadFlags.Force16Bit, false);
				if (sound != null)
				{
					_Sounds.Add(InSoundName, sound);
					return sound;
				}
			}
			return null;
		}
		/// <summary>
		/// Steps through the block grid one cell at a time. Each step takes the axis whose next
		/// cell boundary the ray reaches first and moves one cell along it. The walk ends at the
		/// world edge, past InRange, or at the first block that passes the flag filters.
		/// </summary>
		private static void TraceBlocks(TraceResult InResult, Ray InRay, float InRange, ETraceFlags InFlags)
		{
			int blockSize = (int)SharedCore.World.BlockSize;
			int stepX = InRay.Direction.X > 0.0f ? 1 : -1;
			int stepY = InRay.Direction.Y > 0.0f ? 1 : -1;
			int stepZ = InRay.Direction.Z > 0.0f ? 1 : -1;
			int endCellX = InRay.Direction.X > 0.0f ? SharedCore.World.Size[0] - 1 : 0;
			int endCellY = InRay.Direction.Y > 0.0f ? SharedCore.World.Size[1] - 1 : 0;
			int endCellZ = InRay.Direction.Z > 0.0f ? SharedCore.World.Size[2] - 1 : 0;
			// The start cell is the origin divided by the block size, truncated; with a block size
			// of 100, an X of 250 is in cell 2.
			int cellX = (int)(InRay.Position.X / SharedCore.World.BlockSize);
			int cellY = (int)(InRay.Position.Y / SharedCore.World.BlockSize);
			int cellZ = (int)(InRay.Position.Z / SharedCore.World.BlockSize);
			float distance = 0.0f;
			Vector3 invDirection = InRay.InvDirection;
			bool onlyColliders = InFlags.HasFlag(ETraceFlags.OnlyColliders);
			bool onlyVisible = InFlags.HasFlag(ETraceFlags.OnlyVisible);
			while (true)
			{
				// This is the far boundary of the current cell in the step direction. For cell 2
				// and block size 100, it is (2+1)*100 = 300 when stepping +1 and 2*100 = 200 when
				// stepping -1.
				float planeX = ((float)cellX + 0.5f + (float)stepX * 0.5f) * blockSize;
				float planeY = ((float)cellY + 0.5f + (float)stepY * 0.5f) * blockSize;
				float planeZ = ((float)cellZ + 0.5f + (float)stepZ * 0.5f) * blockSize;
				// Abs keeps the distance positive whichever way the ray points on this axis.
				float distanceX = Math.Abs((planeX - InRay.Position.X) * invDirection.X);
				float distanceY = Math.Abs((planeY - InRay.Position.Y) * invDirection.Y);
				float distanceZ = Math.Abs((planeZ - InRay.Position.Z) * invDirection.Z);
				// Ties go to the later axis: when X equals Y, the Y or Z branch is taken.
				if (distanceX < distanceY && distanceX < distanceZ)
				{
					// Reaching the world edge ends the loop before stepping past it.
					if (cellX == endCellX)
					{
						break;
					}
					distance = distanceX;
					cellX += stepX;
				}
				else if (distanceY < distanceZ)
				{
					if (cellY == endCellY)
					{
						break;
					}
					distance = distanceY;
					cellY += stepY;
				}
				else
				{
					if (cellZ == endCellZ)
					{
						break;
					}
					distance = distanceZ;
					cellZ += stepZ;
				}
				// The distance is the point where the ray enters the new cell, so a hit reports
				// where the ray crosses into that block.
				if (distance > InRange)
				{
					break;
				}
				uint blockIndex = SharedCore.World.GetPositionIndex((ushort)cellX, (ushort)cellY, (ushort)cellZ);
				Block block;
				SharedCore.World.FindBlock(blockIndex, out block);
				if (block == null)
				{
					// An empty cell lets the walk carry on to the next boundary.
					continue;
				}
				BlockType blockType = SharedCore.World.BlockTypeList[block.TypeId];
				if (onlyColliders && !blockType.Flags.HasFlag(EBlockFlags.Blocking))
				{
					continue;
				}
				// Hidden blocks are skipped only when the caller asks for visible blocks and the
				// world is not showing hidden blocks.
				if (!SharedCore.World.ShowHiddenBlocks && onlyVisible && blockType.Flags.HasFlag(EBlockFlags.Hidden))
				{
					continue;
				}
				// This writes over InResult without comparing distances. Trace calls this before
				// testing actors, while InResult still holds the starting length.
				NearBlockInfo info = block.GetNearBlockInfo(SharedCore.World);
				InResult.Object = info.Block;
				InResult.Distance = distance;
				InResult.Normal = InRay.GetIntersectionNormal(info.Box);
				break;
			}
		}
		/// <summary>
		/// Skips the excluded actor and any actor without a root component. With OnlyColliders set,
		/// it also skips actors marked NoCollision or NoTraceCollision. The box built from Position
		/// and Scale is the whole test under FastActorCollision; otherwise it only filters which
		/// actors get their mesh triangles tested.
		/// </summary>
		private static void TraceActors(TraceResult InResult, Ray InRay, List<Actor> InActors, Actor InActorToIgnore, ETraceFlags InFlags)
		{
			foreach (Actor actor in InActors)
			{
				if (actor != InActorToIgnore && actor.RootComponent != null)
				{
					if (!InFlags.HasFlag(ETraceFlags.OnlyColliders) || (!actor.NoCollision && !actor.NoTraceCollision))
					{
						BoundingBox boundingBox = new BoundingBox(actor.Position - actor.Scale * 0.5f, actor.Scale);
						float? boxDistance = InRay.Intersects(boundingBox, false);
						if (boxDistance.HasValue)
						{
							if (InFlags.HasFlag(ETraceFlags.FastActorCollision))
							{
								// The negated test also accepts an equal distance, so a tie
								// replaces an earlier block hit.
								if (!(boxDistance > InResult.Distance))
								{
									InResult.Object = actor;
									InResult.Distance = boxDistance.Value;
									InResult.Normal = InRay.GetIntersectionNormal(boundingBox);
								}
							}
							else
							{
								MeshComponent meshComponent = actor.RootComponent as MeshComponent;
								if (meshComponent != null && meshComponent.Mesh != null)
								{
									Matrix4x4 meshMatrix = meshComponent.Transform.ToMatrix();
									// Vertices are read three at a time as one triangle each,
									// moved into world space by the component's transform matrix.
									for (int i = 0; i < meshComponent.Mesh.Model.Vertices.Length; i += 3)
									{
										Vector3 vertex1 = Vector3.Transform(meshComponent.Mesh.Model.Vertices[i].Position, meshMatrix);
										Vector3 vertex2 = Vector3.Transform(meshComponent.Mesh.Model.Vertices[i + 1].Position, meshMatrix);
										Vector3 vertex3 = Vector3.Transform(meshComponent.Mesh.Model.Vertices[i + 2].Position, meshMatrix);
										TraceTriangle(InRay, actor, ref vertex1, ref vertex2, ref vertex3, InResult);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Keeps the triangle hit if it is not farther than the current result. The normal comes
		/// from the plane through the three vertices, so its direction follows their winding order.
		/// </summary>
		private static void TraceTriangle(Ray InRay, object InOwner, ref Vector3 InVertex1, ref Vector3 InVertex2, ref Vector3 InVertex3, TraceResult InResult)
		{
			float? hitDistance = InRay.IntersectsTriangle(ref InVertex1, ref InVertex2, ref InVertex3);
			if (hitDistance != null)
			{
				if (!(hitDistance > InResult.Distance))
				{
					Plane plane = Plane.CreateFromVertices(InVertex1, InVertex2, InVertex3);
					InResult.Normal = plane.Normal;
					InResult.Distance = hitDistance.Value;
					InResult.Object = InOwner;
				}
			}
		}
		/// <summary>
		/// Shared by every actor and keyed by sound file path.
		/// </summary>
		private static Dictionary<string, Sound> _Sounds;
		/// <summary>
		/// Sent reliably and in sequence; receiving it runs OnRootComponentRep on the client.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced, RepNotify = "OnRootComponentRep")]
		public SceneComponent RootComponent { get; private set; }
		public virtual bool CanUseTeleporter
		{
			get
			{
				return false;
			}
		}
		public virtual bool CanUseJumpPad
		{
			get
			{
				return false;
			}
		}
		public Vector3 RepPosition
		{
			get
			{
				return RootComponent.RepPosition;
			}
		}
		public Vector3 Position
		{
			get
			{
				return RootComponent.Transform.Position;
			}
		}
		public Quaternion Rotation
		{
			get
			{
				return RootComponent.Transform.Rotation;
			}
		}
		public Vector3 Scale
		{
			get
			{
				return RootComponent.Transform.Scale;
			}
		}
		public World World { get; private set; }

		public InputComponent InputComponent { get; private set; }
		public bool NoTick { get; set; }
		public bool NoCollision { get; set; }
		public bool NoTraceCollision { get; set; }
		/// <summary>
		/// When set, TickPhysics skips PerformMove, and PerformMove does not reset Acceleration to
		/// gravity.
		/// </summary>
		public bool HasManualMovement { get; set; }

		public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
		{
			SharedCore.SetConfigDefaults(this, InManager);
		}
		public virtual void SetConfigDefaults()
		{
		}
		public virtual void SetLanguageDefaults()
		{
		}

		/// <summary>
		/// Sound channels are updated only on clients. Every component is cast to ActorComponent,
		/// so each one must be that type.
		/// </summary>
		public virtual void Tick(float InDeltaTime)
		{
			if (IsClient)
			{
				TickSounds(InDeltaTime);
			}
			foreach (var comp in Components)
			{
				((ActorComponent)comp).Tick(InDeltaTime);
			}
		}
		public virtual void PreTickPhysics()
		{
			foreach (var comp in Components)
			{
				((ActorComponent)comp).PreTickPhysics();
			}
		}
		/// <summary>
		/// Components step before the actor moves, and only the server runs automatic movement.
		/// </summary>
		public virtual void TickPhysics(float InDeltaTime, EStepFlags InStepFlags)
		{
			foreach (var comp in Components)
			{
				((ActorComponent)comp).TickPhysics(InDeltaTime, InStepFlags);
			}
			if (!HasManualMovement && RootComponent != null && IsServer)
			{
				PerformMove(InDeltaTime);
			}
		}
		public virtual void PostTickPhysics()
		{
			foreach (var comp in Components)
			{
				((ActorComponent)comp).PostTickPhysics();
			}
		}
		public virtual void Touch(Actor InActor)
		{
		}
		public virtual void UnTouch(Actor InActor)
		{
		}
		public virtual void HitWall(Block InBlock, Vector3 InHitNormal)
		{
			// Removes the part of the velocity that points into the wall. With normal (1,0,0) and
			// velocity (-5,3,0), Dot(v,-n) is 5, so the velocity becomes (0,3,0).
			Velocity += InHitNormal * Vector3.Dot(Velocity, -InHitNormal);
		}
		public virtual void HitFloor(Block InBlock, Vector3 InHitNormal)
		{
			Velocity.Y = 0.0f;
		}
		/// <summary>
		/// Actors without a root component or with NoCollision can go anywhere. Otherwise the
		/// root's bounding box placed at the target must not overlap any block.
		/// </summary>
		public virtual bool CanTeleportTo(Vector3 InPosition)
		{
			if (RootComponent == null || NoCollision)
			{
				return true;
			}
			BoundingBox boundingBox = RootComponent.GetBoundingBox(InPosition);
			return !SharedCore.World.IsIntersectingBlocks(boundingBox);
		}
		public virtual bool IsBlockedBy(BoundingBox InBox)
		{
			if (RootComponent == null || NoCollision)
			{
				return false;
			}
			return RootComponent.GetBoundingBox().Intersects(InBox);
		}
		public virtual bool CanExecuteCommand()
		{
			return true;
		}
		public virtual void OnWorldLoaded(World InWorld)
		{
			World = InWorld;
			foreach (var comp in Components)
			{
				((ActorComponent)comp).OnWorldLoaded(InWorld);
			}
		}
		public virtual void GetView(out Vector3 OutPosition, out Quaternion OutRotation)
		{
			OutPosition = Position;
			OutRotation = Rotation;
		}
		public virtual void GetForwardLeft(out Vector3 OutForward, out Vector3 OutLeft)
		{
			OutForward = RootComponent.Transform.Forward;
			OutLeft = RootComponent.Transform.Left;
		}
		/// <summary>
		/// The owning client plays the sound itself in 2D. The server sends it to every player
		/// except the owner.
		/// </summary>
		public virtual void PlayOwnedSound(string InSoundName, float InVolume = 1.0f, bool InPlay2D = false)
		{
			if (IsClient)
			{
				PlaySound(InSoundName, InVolume, true);
				return;
			}
			foreach (Player player in SharedCore.Players)
			{
				if (player.NetOwner != NetOwner)
				{
					player.ClientActorPlaySound(this, InSoundName, InVolume, InPlay2D);
				}
			}
		}
		/// <summary>
		/// Does nothing without a loaded world or a sound name. On the server it sends the sound to
		/// players: all of them, or only the owner when the actor replicates to its owner only. On
		/// a client, a 3D sound is dropped when there is no root component or the camera is out of
		/// hearing range.
		/// </summary>
		public virtual void PlaySound(string InSoundName, float InVolume = 1.0f, bool InPlay2D = false)
		{
			if (SharedCore.World == null || !SharedCore.World.IsLoaded || string.IsNullOrEmpty(InSoundName))
			{
				return;
			}
			if (!IsServer)
			{
				if (!InPlay2D && (RootComponent == null || !CanHear(Position)))
				{
					return;
				}
			}

			if (IsServer)
			{
				foreach (Player player in SharedCore.Players)
				{
					if (!IsOnlyOwnerReplicated || NetOwner == player.NetOwner)
					{
						player.ClientActorPlaySound(this, InSoundName, InVolume, InPlay2D);
					}
				}
			}
			else
			{
				Sound sound = LoadSound(InSoundName);
				if (sound == null)
				{
					return;
				}
				Channel channel = sound.GetChannel(false);
				if (channel == null)
				{
					return;
				}
				// The channel is tracked so TickSounds can move it with the actor and drop it once
				// it stops.
				_SoundChannels.Add(channel);
				if (InPlay2D)
				{
					// 2D playback runs at half the requested volume.
					channel.Play2D(InVolume * 0.5f, true);
					return;
				}
				channel.Play3D(Position, InVolume, true);
			}
		}
		/// <summary>
		/// Throws without a root component. Unless movement is manual, it overwrites Acceleration
		/// with gravity on every call, then adds it into Velocity and moves by Velocity times the
		/// delta. Starting from rest, one 1/60 s step gives a Y velocity of -1045/60 ≈ -17.42 and a
		/// move of about -0.29. Touch updates run only when the actor actually moves.
		/// </summary>
		public virtual void PerformMove(float InDeltaTime)
		{
			if (RootComponent == null)
			{
				throw new InvalidOperationException("RootComponent");
			}
			if (!HasManualMovement)
			{
				Acceleration = new Vector3(0.0f, -GRAVITY, 0.0f);
			}
			ModifyVelocity(InDeltaTime);
			if (Velocity != Vector3.Zero)
			{
				RootComponent.ProcessMove(Velocity * InDeltaTime, false);
				RootComponent.UpdateTouchingActors();
				RootComponent.UpdateTouchingBlocks(false);
			}
		}
		public virtual void Teleport(Vector3 InPosition, Quaternion InRotation)
		{
			if (RootComponent == null)
			{
				throw new InvalidOperationException("RootComponent");
			}
			// Interpolation is reset before the new position and rotation are set.
			RootComponent.ResetInterpolation();

			RootComponent.SetPosition(InPosition, true);
			RootComponent.SetRotation(InRotation, true);
			RootComponent.UpdateTouchingBlocks(true);
		}
		/// <summary>
		/// A zero impact without override does nothing, so OnImpact does not fire. A zero impact
		/// with override stops the actor and still fires OnImpact.
		/// </summary>
		public void AddImpact(Vector3 InImpact, bool InOverrideVelocity)
		{
			if (RootComponent == null)
			{
				throw new InvalidOperationException("RootComponent");
			}
			if (InImpact == Vector3.Zero && !InOverrideVelocity)
			{
				return;
			}
			if (InOverrideVelocity)
			{
				Velocity = InImpact;
			}
			else
			{
				Velocity += InImpact;
			}
			OnImpact();
		}

		/// <summary>
		/// Actors start out with no collision and no trace collision; subclasses turn these on when
		/// needed.
		/// </summary>
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();
			NoCollision = true;
			NoTraceCollision = true;
		}

		/// <summary>
		/// The server or client hook runs before registration. An actor created after the world has
		/// loaded gets OnWorldLoaded at once, so it still receives the world.
		/// </summary>
		protected override void Created()
		{
			base.Created();
			if (IsServer)
			{
				ServerCreated();
			}
			else if (IsClient)
			{
				ClientCreated();
			}
			SharedCore.Actors.Add(this);
			if (SharedCore.World != null && SharedCore.World.IsLoaded)
			{
				OnWorldLoaded(SharedCore.World);
			}
		}
		protected override void Destroyed()
		{
			base.Destroyed();
			SharedCore.Actors.Remove(this);
			if (Content != null)
			{
				Content.Dispose();
			}
		}
		/// <summary>
		/// Only an owned actor on a client gets an input component. The root is built by the server
		/// or by an actor that does not replicate; replicating clients receive it instead.
		/// </summary>
		protected override void CreateDefaultComponents(object[] InParams)
		{
			if (IsClient && NetOwner != null)
			{
				InputComponent = CreateInputComponent(InParams);
			}
			if (IsServer || !Replicates)
			{
				RootComponent = CreateRootComponent(InParams);
				if (RootComponent != null)
				{
					RootComponentCreated();
				}
			}
		}
		protected virtual void ServerCreated()
		{
		}
		/// <summary>
		/// The channel list exists only on clients, so TickSounds returns early elsewhere. Owned
		/// actors also get a ContentManager bound to the graphics device, which Destroyed disposes.
		/// </summary>
		protected virtual void ClientCreated()
		{
			_SoundChannels = new List<Channel>();
			if (NetOwner != null)
			{
				Content = new ContentManager();
				Content.RegisterDevice<GraphicsDevice>(GameCore.Instance.Graphics);
			}
		}
		protected virtual SceneComponent CreateRootComponent(object[] InParams)
		{
			return null;
		}
		protected virtual InputComponent CreateInputComponent(object[] InParams)
		{
			return null;
		}
		protected virtual void RootComponentCreated()
		{
		}
		/// <summary>
		/// Adds acceleration times the time step to the velocity once per step.
		/// </summary>
		protected virtual void ModifyVelocity(float InDeltaTime)
		{
			Velocity += Acceleration * InDeltaTime;
		}
		protected virtual void OnImpact()
		{
		}

		/// <summary>
		/// Runs RootComponentCreated on clients for the replicated root, as CreateDefaultComponents
		/// does for a locally built one.
		/// </summary>
		private void OnRootComponentRep(object InLastValue)
		{
			if (RootComponent != null)
			{
				RootComponentCreated();
			}
		}
		/// <summary>
		/// Walks backwards so RemoveAt does not shift channels that are still to be checked.
		/// Stopped channels are dropped, and 3D channels follow the actor.
		/// </summary>
		private void TickSounds(float InDeltaTime)
		{
			if (_SoundChannels == null)
			{
				return;
			}
			for (int i = _SoundChannels.Count - 1; i >= 0; i--)
			{
				Channel channel = _SoundChannels[i];
				if (channel.Status == EChannelStatus.Stopped)
				{
					_SoundChannels.RemoveAt(i);
				}
				else if (channel.Is3D && RootComponent != null)
				{
					channel.Position = Position;
				}
			}
		}
		private bool CanHear(Vector3 InPosition)
		{
			Camera camera = GameCore.ModelRenderer.Camera;
			// Squared lengths avoid a square root. With Range.Y at 100, a sound 80 away gives 6400
			// < 10000 and is heard.
			return (camera.Position - InPosition).LengthSquared() < camera.Range.Y * camera.Range.Y;
		}

		protected ContentManager Content { get; private set; }
		/// <summary>
		/// These are public fields rather than properties, so callers can set one part directly, as
		/// HitFloor does with Velocity.Y.
		/// </summary>
		public Vector3 Acceleration;
		public Vector3 Velocity;

		private List<Channel> _SoundChannels;
	}
}
