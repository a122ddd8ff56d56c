/*
 * Scoreboard for the catch mode that adds a score column and a ready column to the base team
 * scoreboard and tints the rows of catchers. AddColumns and CreateSubItems insert at the same
 * positions, so each row's sub-items line up with the columns UpdateSubItems fills: name, score,
 * ping, ready.
 */
using dalbeVia.Core;
using dalbeVia.Forms;
using System.Collections.Generic;

namespace Cuby
{
    public class CatchScoreBoard : TeamScoreBoard
    {
        /// <summary>
        /// Pale red at alpha 64 of 255, drawn behind a catcher's name.
        /// </summary>
        private static readonly Color CatcherColor = Color.FromArgb(64, 255, 128, 128);

        protected override int MaxPlayerViewWidth { get { return 380; } }

        public CatchScoreBoard(Desktop InDesktop) : base(InDesktop)
        { }

        protected override List<Control> CreateSubItems(PlayerState InPS)
        {
            var list = base.CreateSubItems(InPS);

            // The label at index 1 matches the Score column inserted at 1, and the appended label
            // matches the Ready column.
            list.Insert(1, new Label { Padding = SubItemPadding, TextAlign = EContentAlignment.MiddleCenter, TextWordBreak = false });
            list.Add(new Label { Padding = SubItemPadding, TextAlign = EContentAlignment.MiddleCenter, TextWordBreak = false });

            return list;
        }

        protected override void UpdateSubItems(ListView.Item InItem, int InIndex, PlayerState InPS)
        {
            CatchPlayerState playerState = InPS as CatchPlayerState;
            if(playerState == null)
            {
                return;
            }

            // Non-catchers get a transparent background, so an earlier tint is removed when the
            // role changes.
            Color backColor = playerState.IsCatcher ? CatcherColor : Color.Transparent;
            
            // Player name
            InItem.SubItems[0].BackColor = backColor;
            InItem.SubItems[0].Text = playerState.PlayerName;

            // Score
            InItem.SubItems[1].Text = playerState.Score.ToString();

            // Ping
            InItem.SubItems[2].Text = ((int)playerState.Ping).ToString() + " ms";

            // Ready
            InItem.SubItems[3].Text = playerState.IsReady ? CubyColor.Green.ToString("C") + YesText : CubyColor.Red.ToString("C") + NoText;
        }

        protected override void AddColumns(ListView InView, string InNameText)
        {
            base.AddColumns(InView, InNameText);

            // Width 48, centred, placed right after the name column.
            InView.Columns.Insert(1, new AutoSizeColumn(ScoreText, 48, EContentAlignment.MiddleCenter));
            InView.Columns.Add(new AutoSizeColumn(ReadyText, 48, EContentAlignment.MiddleCenter));
        }
    }
}
