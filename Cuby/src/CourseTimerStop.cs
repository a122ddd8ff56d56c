using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Audio;
using System.IO;

namespace Cuby
{
    /// <summary>
    /// A block that stops the timer when a pawn reaches it with enough checkpoints for the matching
    /// course.
    /// </summary>
    public class CourseTimerStop : DataBlock
    {
        /// <summary>
        /// Name of the course
        /// <para>If not specified, the map name is chosen</para>
        /// </summary>
        [ConfigVariable]
        [Setting(Max = 32)]
        public string CourseName
        {
            get;
            set;
        }

        /// <summary>
        /// How many checkpoints a player must touch before reaching this block
        /// </summary>
        [ConfigVariable]
        [Setting(Max = 65535)]
        public ushort CheckpointsNeeded
        {
            get;
            set;
        }

        public CourseTimerStop(uint InPosition, ushort InTypeId) : base(InPosition, InTypeId) {}

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            CourseName = string.Empty;
            CheckpointsNeeded = 0;
        }

        /// <summary>
        /// The field order must match ReadRev1: the name first, then the needed count.
        /// </summary>
        public override void WriteData(BinaryWriter InWriter)
        {
            InWriter.Write(CourseName);
            InWriter.Write(CheckpointsNeeded);
        }

        public override void ReadData(BinaryReader InReader, uint InRevision)
        {
            if(InRevision == 1)
            {
                ReadRev1(InReader);
            }
        }

        public override bool Touch(Actor InActor, bool InWasTeleported)
        {
            base.Touch(InActor, InWasTeleported);

            if(SharedCore.RepManager.NetMode != dalbeVia.Net.Replication.ENetMode.Server)
            {
                return true;
            }

            // An empty CourseName falls back to the world name, as on the start block. With
            // CheckpointsNeeded at 0, any player on the course stops the timer.
            string FinalCourseName = string.IsNullOrEmpty(CourseName) ? SharedCore.World?.Name : CourseName;
            if(((InActor as Pawn)?.PlayerState is TimeTrialsPlayerState PlayerState) && PlayerState.CourseName == FinalCourseName && PlayerState.NumCheckpoints >= CheckpointsNeeded)
            {
                PlayerState.StopTimer(false);
            }

            return true;
        }

        private void ReadRev1(BinaryReader InReader)
        {
            CourseName = InReader.ReadString();
            CheckpointsNeeded = InReader.ReadUInt16();
        }
    }
}
