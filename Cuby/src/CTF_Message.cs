/*
 * Defines the localized flag-event messages. The server sends an ID plus the flag's team index,
 * and the receiving side picks the text by ID and the sound by whether the flag belongs to the
 * local player's team.
 */
using dalbeVia.Config;
using dalbeVia.Net;
using System;

namespace Cuby
{
    public class CTF_Message : LocalizedMessage
    {
        /// <summary>
        /// CTF_Game sends these values as ints, so reordering the members changes the numbers that
        /// map to each event.
        /// </summary>
        public enum ID
        {
            FlagScored,
            FlagDropped,
            FlagReturned,
            FlagTaken,
            FlagReset
        }

        [LocalizationVariable]
        private string FlagScoredText;

        [LocalizationVariable]
        private string FlagDroppedText;

        [LocalizationVariable]
        private string FlagReturnedText;

        [LocalizationVariable]
        private string FlagTakenText;

        [LocalizationVariable]
        private string FlagResetText;

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();

            FlagScoredText =
            FlagDroppedText =
            FlagReturnedText =
            FlagTakenText =
            FlagResetText = string.Empty;
        }

        /// <summary>
        /// The first byte of the extra data is the flag's team index, and the position is rewound
        /// to 0 so that byte is read regardless of earlier reads. Example: red's flag (index 0)
        /// taken while the local player is on blue (1) makes the byte differ from localTeam, so the
        /// enemy "FlagTaken" sound plays. This relies on GameCore.Player having a player state.
        /// </summary>
        public override string GetSound(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
        {
            ID id = (ID)InSwitch;
            byte localTeam = GameCore.Player.PlayerState.TeamIndex;
            InExtraData.Position = 0;

            if (InExtraData.ReadByte() != localTeam)
            {
                switch (id)
                {
                    case ID.FlagScored: return @"Content/Sounds/Game/CTF_EnemyFlagScored.ogg";
                    case ID.FlagDropped: return @"Content/Sounds/Game/CTF_EnemyFlagDropped.ogg";
                    case ID.FlagReturned: return @"Content/Sounds/Game/CTF_EnemyFlagReturned.ogg";
                    case ID.FlagTaken: return @"Content/Sounds/Game/CTF_EnemyFlagTaken.ogg";
                    case ID.FlagReset: return @"Content/Sounds/Game/CTF_EnemyFlagReset.ogg";
                    default: return base.GetSound(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
                }
            }
            else
            {
                switch (id)
                {
                    case ID.FlagScored: return @"Content/Sounds/Game/CTF_FlagScored.ogg";
                    case ID.FlagDropped: return @"Content/Sounds/Game/CTF_FlagDropped.ogg";
                    case ID.FlagReturned: return @"Content/Sounds/Game/CTF_FlagReturned.ogg";
                    case ID.FlagTaken: return @"Content/Sounds/Game/CTF_FlagTaken.ogg";
                    case ID.FlagReset: return @"Content/Sounds/Game/CTF_FlagReset.ogg";
                    default: return base.GetSound(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
                }
            }
        }

        /// <summary>
        /// IDs outside the enum fall through to the base text.
        /// </summary>
        protected override string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
        {
            ID id = (ID)InSwitch;
            switch (id)
            {
                case ID.FlagScored: return FlagScoredText;
                case ID.FlagDropped: return FlagDroppedText;
                case ID.FlagReturned: return FlagReturnedText;
                case ID.FlagTaken: return FlagTakenText;
                case ID.FlagReset: return FlagResetText;
                default: return base.GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
            }
        }
    }
}
