/*
 * A player start that also carries a course name and a checkpoint index as editable settings. Both
 * are saved after the base player-start data and read back in that same order when the stored
 * revision is 1.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Net;
using System.IO;

namespace Cuby
{
    public class CoursePlayerStart : PlayerStart
    {
        /// <summary>
        /// Name of the course to join if this playerstart is selected
        /// </summary>
        [ConfigVariable]
        [Setting(Max = 32)]
        public string CourseName
        {
            get;
            set;
        }

        /// <summary>
        /// To which checkpoint the players should be chained
        /// </summary>
        [ConfigVariable]
        [Setting(Max = ushort.MaxValue)]
        public ushort CheckpointIndex
        {
            get;
            set;
        }

        //
        // Constructors
        //

        public CoursePlayerStart(uint InPosition, ushort InTypeId) : base(InPosition, InTypeId) {}

        //
        // Inherited methods
        //

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            // CheckpointIndex is not reset here, so it keeps its previous value, 0 on a new
            // instance.
            CourseName = string.Empty;
        }

        public override void WriteData(BinaryWriter InWriter)
        {
            base.WriteData(InWriter);

            // The order here must match ReadRev1: the string first, then the ushort.
            InWriter.Write(CourseName);
            InWriter.Write(CheckpointIndex);
        }

        public override void ReadData(BinaryReader InReader, uint InRevision)
        {
            base.ReadData(InReader, InRevision);

            // For any revision other than 1, only the base data is read and both course fields
            // keep their current values.
            if(InRevision == 1)
            {
                ReadRev1(InReader);
            }
        }

        //
        // Private methods
        //

        private void ReadRev1(BinaryReader InReader)
        {
            CourseName = InReader.ReadString();
            CheckpointIndex = InReader.ReadUInt16();
        }
    }
}
