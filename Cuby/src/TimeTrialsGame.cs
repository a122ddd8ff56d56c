/*
 * Runs the time-trial mode on the server. It names the world, game-state, player and pawn types to
 * create, keeps each registered player's best time per course version in a LiteDB file, and serves
 * the fastest of those times as a download. A finished run reaches ProcessMapRecord from the
 * player state, which saves the time, ranks it and broadcasts a localized message. A client
 * fetches the table with a download request whose buffer holds the command name, the course name
 * and the version.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using dalbeVia;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;

namespace Cuby
{
    public class TimeTrialsGame : GameMode
    {
        /// <summary>
        /// Format string for TimeSpan values with escaped separators, so 75.432 seconds prints as
        /// 00:01:15.432.
        /// </summary>
        public static readonly string TimeFormat = "{0:" + @"hh\:mm\:ss\.fff" + "}";
        public static readonly string DateFormat = "{0:" + CultureInfo.InstalledUICulture.DateTimeFormat.ShortDatePattern + "}";

        public static readonly string MapRecordsTransferName = "MapRecords";
        public static readonly string MapRecordsFileName = "TimeTrialRecords.db";
        public static readonly int MaxRecords = 10;

        public override Type WorldClass
        {
            get
            {
                return typeof(TimeTrialsWorld);
            }
        }

        public override Type GameStateClass
        {
            get
            {
                return typeof(TimeTrialsGameState);
            }
        }

        public override Type PlayerClass
        {
            get
            {
                return typeof(TimeTrialsPlayer);
            }
        }

        public override Type DefaultSpectatorPawnClass
        {
            get
            {
                return typeof(SpectatorPawn);
            }
        }

        public override Type DefaultPawnClass
        {
            get
            {
                return typeof(UT_Pawn);
            }
        }

        /// <summary>
        /// Color codes that are put in front of text to tint it, as TimeTrialsMessage does with the
        /// rank color.
        /// </summary>
        private static readonly string Gold = Color.FromArgb(255, 223, 0).ToString("C");
        private static readonly string Silver = Color.FromArgb(192, 192, 192).ToString("C");
        private static readonly string Bronze = Color.FromArgb(205, 127, 50).ToString("C");
        private static readonly string Gray = Color.Gray.ToString("C");

        /// <summary>
        /// Ranks 1, 2 and 3 get gold, silver and bronze; every other value, including 0 or
        /// negatives, gets gray.
        /// </summary>
        public static string GetRankColor(int InRank)
        {
            switch (InRank)
            {
                case 1:
                    return Gold;
                case 2:
                    return Silver;
                case 3:
                    return Bronze;
            }

            return Gray;
        }

        public TimeTrialsGame()
        {
            Name = "Time Trials";
        }

        public override bool OnTransferRequest(TransferRequestEventArgs InArgs)
        {
            // Rewinds the buffer so the command string is read from the start, whatever earlier
            // handlers consumed.
            InArgs.RequestBuffer.Position = 0;

            string Command = InArgs.RequestBuffer.ReadString();

            if (InArgs.Type == ERequestType.Download && Command == MapRecordsTransferName)
            {
                return true;
            }
            return base.OnTransferRequest(InArgs);
        }

        public override byte[] OnTransferStart(TransferSetupEventArgs InArgs)
        {
            // Expected buffer layout: command, course name, then a UInt32 course version.
            InArgs.RequestBuffer.Position = 0;

            string Command = InArgs.RequestBuffer.ReadString();
            if (Command == MapRecordsTransferName)
            {
                string CourseName = InArgs.RequestBuffer.ReadString();
                uint CourseVersion = InArgs.RequestBuffer.ReadUInt32();
                return GetMapRecordsData(CourseName, CourseVersion);
            }
            return base.OnTransferStart(InArgs);
        }

        /// <summary>
        /// Saves the time for registered players, then ranks it as one plus the count of stored
        /// times on the same course and version that are strictly faster. With stored times of 50,
        /// 60 and 70 s, a 65 s run ranks 3, and equal times share a rank. Guest times are ranked
        /// against the stored ones but never saved. Nothing happens when the world has no name.
        /// </summary>
        public virtual void ProcessMapRecord(TimeTrialsPlayerState InPS, string InCourseName, uint InCourseVersion, long InTime)
        {
            if (string.IsNullOrEmpty(SharedCore.World?.Name))
            {
                return;
            }
            // The file is opened per call and disposed at the end of the block. Each world name
            // plus version gets its own collection, so "Alpha" version 3 uses "Alpha3".
            using (LiteDatabase DB = new LiteDatabase(SharedCore.Config.DataDirectory + MapRecordsFileName))
            {
                ILiteCollection<TimeTrialsMapRecord> Collection = DB.GetCollection<TimeTrialsMapRecord>(SharedCore.World.Name + SharedCore.World.Version);

                if (!InPS.IsGuest)
                {
                    InsertOrUpdateMapRecord(Collection, InPS, InCourseName, InCourseVersion, InTime);
                }
                // This count runs after the insert, but the player's own row never adds to it
                // because its time is not strictly lower.
                var Rank = 1 + Collection.Count(X => X.CourseName == InCourseName && X.CourseVersion == InCourseVersion && X.Time < InTime);

                BroadcastMapRecord(InPS, InCourseName, InTime, Rank);
            }
        }

        protected override void StartGame()
        {
        }

        protected override void EndGame()
        {
        }

        /// <summary>
        /// Payload is an Int32 count followed by up to MaxRecords records, fastest first, each
        /// written by AppendToBuffer. It returns null without a world name and a count of 0 when
        /// the course has no records.
        /// </summary>
        protected virtual byte[] GetMapRecordsData(string InCourseName, uint InCourseVersion)
        {
            if (string.IsNullOrEmpty(SharedCore.World?.Name))
            {
                return null;
            }
            using (LiteDatabase DB = new LiteDatabase(SharedCore.Config.DataDirectory + MapRecordsFileName))
            {
                ILiteCollection<TimeTrialsMapRecord> Collection = DB.GetCollection<TimeTrialsMapRecord>(SharedCore.World.Name + SharedCore.World.Version);

                List<TimeTrialsMapRecord> Records = Collection.Find(X => X.CourseName == InCourseName && X.CourseVersion == InCourseVersion, 0, int.MaxValue).OrderBy(X => X.Time).Take(MaxRecords).ToList();

                NetBuffer Buffer = new NetBuffer();
                Buffer.AppendInt32(Records.Count);
                foreach (TimeTrialsMapRecord Record in Records)
                {
                    Record.AppendToBuffer(Buffer);
                }

                return Buffer.Data;
            }
        }

        /// <summary>
        /// Keeps one row per player, course and version. A stored time that is strictly faster
        /// stays untouched. An equal or faster new time overwrites the time and the UTC date, and a
        /// missing row is created.
        /// </summary>
        protected virtual void InsertOrUpdateMapRecord(ILiteCollection<TimeTrialsMapRecord> InMapRecords, TimeTrialsPlayerState InPS, string InCourseName, uint InCourseVersion, long InTime)
        {
            TimeTrialsMapRecord Record = InMapRecords.FindOne(X => X.CourseName == InCourseName && X.CourseVersion == InCourseVersion && X.PlayerName == InPS.PlayerName);
            if (Record == null)
            {
                Record = new TimeTrialsMapRecord
                {
                    CourseName = InCourseName,
                    CourseVersion = InCourseVersion,
                    PlayerName = InPS.PlayerName,
                };
            }
            else if (Record.Time < InTime)
            {
                return;
            }

            Record.Time = InTime;
            Record.Date = DateTime.UtcNow;

            InMapRecords.Upsert(Record);

            InMapRecords.EnsureIndex(X => X.CourseName);
            InMapRecords.EnsureIndex(X => X.CourseVersion);

            InMapRecords.EnsureIndex(X => X.PlayerName);
            InMapRecords.EnsureIndex(X => X.Time);
            InMapRecords.EnsureIndex(X => X.Date);
        }

        /// <summary>
        /// Writes the course name, the time in ticks and the rank, in the order TimeTrialsMessage
        /// reads them. Preset 1 selects the guest text and 0 the player text, matching
        /// TimeTrialsMessage.ID.
        /// </summary>
        protected virtual void BroadcastMapRecord(TimeTrialsPlayerState InPS, string InCourseName, long InTime, int InRank)
        {
            var data = new NetBuffer();
            data.AppendString(InCourseName);
            data.AppendInt64(InTime);
            data.AppendInt32(InRank);

            var InDataPreset = InPS.IsGuest ? 1 : 0;
            BroadCastLocalizedMessage<TimeTrialsMessage>(InDataPreset, InPS, null, null, data);
        }
    }
}
