/*
 * Holds one player's best time on one course version, both as a LiteDB document and on the wire.
 * FromBuffer reads in the order AppendToBuffer writes: course name, version, player name, time in
 * ticks, then the date as ToBinary. Id is not sent, so a record read from a buffer keeps Id 0.
 */
using dalbeVia.Net;
using System;

namespace Cuby
{
    public class TimeTrialsMapRecord
    {
        public int Id { get; set; }
        public string CourseName { get; set; }
        public uint CourseVersion { get; set; }
        public string PlayerName { get; set; }
        public long Time { get; set; }
        public DateTime Date { get; set; }

        public static TimeTrialsMapRecord FromBuffer(NetBuffer InBuffer)
        {
            TimeTrialsMapRecord Record = new TimeTrialsMapRecord
            {
                CourseName = InBuffer.ReadString(),
                CourseVersion = InBuffer.ReadUInt32(),
                PlayerName = InBuffer.ReadString(),
                Time = InBuffer.ReadInt64(),
                Date = DateTime.FromBinary(InBuffer.ReadInt64())
            };
            return Record;
        }

        public void AppendToBuffer(NetBuffer InBuffer)
        {
            InBuffer.AppendString(CourseName);
            InBuffer.AppendUInt32(CourseVersion);
            InBuffer.AppendString(PlayerName);
            InBuffer.AppendInt64(Time);
            InBuffer.AppendInt64(Date.ToBinary());
        }
    }
}
