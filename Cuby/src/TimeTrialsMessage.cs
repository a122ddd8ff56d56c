/*
 * Turns the data sent by TimeTrialsGame.BroadcastMapRecord into a chat line. GetText picks the
 * localized template by ID, and GetFormatters supplies four arguments tinted with the rank color
 * and followed by white again.
 */
using System;
using dalbeVia;
using dalbeVia.Audio;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
    public class TimeTrialsMessage : LocalizedMessage
    {
        /// <summary>
        /// The values match the preset BroadcastMapRecord sends: 0 for registered players, 1 for
        /// guests.
        /// </summary>
        public enum ID
        {
            PlayerFinished,
            GuestFinished
        }

        [LocalizationVariable] private string PlayerFinishedText;
        [LocalizationVariable] private string GuestFinishedText;

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();

            // Both templates default to empty, so without localized values the line holds only the
            // white color prefix.
            PlayerFinishedText = GuestFinishedText = string.Empty;
        }

        protected override object[] GetFormatters(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
        {
            switch ((ID)InSwitch)
            {
                case ID.PlayerFinished:
                    return ParsePlayerFinished(InPS1, InExtraData);
                // Guests use the same payload layout; only the template differs.
                case ID.GuestFinished:
                    return ParsePlayerFinished(InPS1, InExtraData);
            }

            return base.GetFormatters(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
        }

        protected override string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
        {
            switch ((ID)InSwitch)
            {
                case ID.PlayerFinished:
                    return WhiteText + PlayerFinishedText;
                case ID.GuestFinished:
                    return WhiteText + GuestFinishedText;
            }

            return base.GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
        }

        private static readonly string WhiteText = CubyColor.White.ToString("C");
        /// <summary>
        /// Returns the player name (DefaultName when the state is null), course name, time and rank
        /// in that order. The time is in ticks, so 754,320,000 becomes 00:01:15.432.
        /// </summary>
        private object[] ParsePlayerFinished(PlayerState InPS1, NetBuffer InExtraData)
        {
            // Reads in the order BroadcastMapRecord writes: course name, then time, then rank.
            var CourseName = InExtraData.ReadString();
            var Time       = InExtraData.ReadInt64();
            var Rank       = InExtraData.ReadInt32();

            string RankColor = TimeTrialsGame.GetRankColor(Rank);
            string ColoredCourseName = RankColor + CourseName + WhiteText;
            string TimeString  = RankColor + string.Format(TimeTrialsGame.TimeFormat, new TimeSpan(Time)) + WhiteText;
            string RankString  = $"{RankColor}{Rank}{WhiteText}";

            return new object[]
            {
                InPS1?.PlayerName ?? DefaultName,
                ColoredCourseName,
                TimeString,
                RankString
            };
        }
    }
}
