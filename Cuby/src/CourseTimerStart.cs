using dalbeVia;
using dalbeVia.Config;
using System;
using System.IO;

namespace Cuby
{
    /// <summary>
    /// A block that starts the course timer when a pawn leaves it on a dedicated server.
    /// </summary>
    public class CourseTimerStart : DataBlock
    {
        //
        // Replicated properties
        //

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
        /// Version of the course
        /// </summary>
        [ConfigVariable]
        [Setting(Min = 1)]
        public uint CourseVersion
        {
            get;
            set;
        }

        //
        // Constructors
        //

        public CourseTimerStart(uint InPosition, ushort InTypeId) : base(InPosition, InTypeId) {}

        //
        // Inherited methods
        //

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            CourseName = string.Empty;
            CourseVersion = 1;
        }

        /// <summary>
        /// The fields written here are base data, the name, then the version, in the order
        /// ReadRev1 reads them.
        /// </summary>
        public override void WriteData(BinaryWriter InWriter)
        {
            base.WriteData(InWriter);

            InWriter.Write(CourseName);
            InWriter.Write(CourseVersion);
        }

        public override void ReadData(BinaryReader InReader, uint InRevision)
        {
            if(InRevision == 1)
            {
                ReadRev1(InReader);
            }
        }

        /// <summary>
        /// The timer starts on leaving the block, not on entering it, so time spent standing on the
        /// start does not count.
        /// </summary>
        public override bool UnTouch(Actor InActor, bool InWasTeleported)
        {
            base.UnTouch(InActor, InWasTeleported);

            // An empty CourseName falls back to the world name. If both are empty, no timer
            // starts.
            string FinalCourseName = string.IsNullOrEmpty(CourseName) ? SharedCore.World?.Name : CourseName;
            if(SharedCore.RepManager.NetMode != dalbeVia.Net.Replication.ENetMode.Server || string.IsNullOrEmpty(FinalCourseName))
            {
                return true;
            }

            (((InActor as Pawn)?.PlayerState as TimeTrialsPlayerState))?.StartTimer(FinalCourseName, CourseVersion);
            return true;
        }

        //
        // Private methods
        //

        private void ReadRev1(BinaryReader InReader)
        {
            CourseName = InReader.ReadString();
            CourseVersion = InReader.ReadUInt32();
        }
    }
}
