using dalbeVia;
using dalbeVia.Config;
using System;
using System.IO;

namespace Cuby
{
    /// <summary>
    /// A map block that counts toward a player's course progress when touched on a dedicated
    /// server.
    /// </summary>
    public class CourseCheckpoint : DataBlock
    {
        //
        // Replicated properties
        //

        /// <summary>
        /// Name of the course this checkpoint is part of
        /// </summary>
        [ConfigVariable]
        [Setting(Max = 32)]
        public string CourseName
        {
            get;
            set;
        }

        /// <summary>
        /// Index that identifies this checkpoint in its course
        /// </summary>
        [ConfigVariable]
        [Setting(Min = 1, Max = ushort.MaxValue)]
        public ushort Index
        {
            get;
            set;
        }

        /// <summary>
        /// If this checkpoint can just complete if this checkpoint was reached during a checkpoint, or if it is part of a set of checkpoints
        /// </summary>
        [ConfigVariable]
        [Setting]
        public bool IsGrouped
        {
            get;
            set;
        }

        //
        // Properties
        //

        /// <summary>
        /// Sound to play when the player reaches a checkpoint
        /// </summary>
        public string CheckpointSoundName
        {
            get;
            private set;
        }

        //
        // Constructors
        //

        public CourseCheckpoint(uint InPosition, ushort InTypeId) : base(InPosition, InTypeId)
        {
            CheckpointSoundName = @"Content/Sounds/Game/CourseCheckpoint.ogg";
        }

        //
        // Inherited methods
        //

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            CourseName = string.Empty;
            IsGrouped = true;
        }

        /// <summary>
        /// The field order here must match ReadRev1: name, index, then the grouped flag.
        /// </summary>
        public override void WriteData(BinaryWriter InWriter)
        {
            InWriter.Write(CourseName);
            InWriter.Write(Index);
            InWriter.Write(IsGrouped);
        }

        public override void ReadData(BinaryReader InReader, uint InRevision)
        {
            // Only revision 1 is read. For any other revision the defaults from SetConfigDefaults
            // remain in place.
            if(InRevision == 1)
            {
                ReadRev1(InReader);
            }
        }

        public override bool Touch(Actor InActor, bool InWasTeleported)
        {
            base.Touch(InActor, InWasTeleported);

            // Progress is tracked only on a dedicated server. Elsewhere the touch is accepted
            // without any effect.
            if(SharedCore.RepManager.NetMode != dalbeVia.Net.Replication.ENetMode.Server)
            {
                return true;
            }

            // The player state decides whether this checkpoint counts. Only when it does is
            // progress recorded and the sound played.
            if(InActor is Pawn ActorPawn && ActorPawn.PlayerState is TimeTrialsPlayerState PlayerState && PlayerState.CanReachCheckpoint(this))
            {
                PlayerState.CheckpointReached(this);
                ActorPawn.PlaySound(CheckpointSoundName);
            }

            return true;
        }

        //
        // Private methods
        //

        private void ReadRev1(BinaryReader InReader)
        {
            CourseName = InReader.ReadString();
            Index = InReader.ReadUInt16();
            IsGrouped = InReader.ReadBoolean();
        }
    }
}
