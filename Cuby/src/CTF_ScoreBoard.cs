/*
 * Extends the team scoreboard with a score column after the name and a ready column at the end,
 * adding matching label sub-items to each row. Rows are filled from CTF_PlayerState with the name
 * in the team color, the score, the ping in milliseconds and the ready state in green or red.
 */
using dalbeVia.Core;
using dalbeVia.Forms;
using System.Collections.Generic;

namespace Cuby
{
    public class CTF_ScoreBoard : TeamScoreBoard
    {
        protected override int MaxPlayerViewWidth
        {
            get { return 380; }
        }

        public CTF_ScoreBoard(Desktop InDesktop) : base(InDesktop)
        {
        }

        /// <summary>
        /// The insert at index 1 and the append at the end must mirror AddColumns so that each
        /// sub-item sits under its column.
        /// </summary>
        protected override List<dalbeVia.Forms.Control> CreateSubItems(PlayerState InPS)
        {
            List<dalbeVia.Forms.Control> subItems = base.CreateSubItems(InPS);

            subItems.Insert(1, new dalbeVia.Forms.Label()
            {
                Padding = SubItemPadding,
                TextAlign = EContentAlignment.MiddleCenter,
                TextWordBreak = false
            });

            subItems.Add(new dalbeVia.Forms.Label()
            {
                Padding = SubItemPadding,
                TextAlign = EContentAlignment.MiddleCenter,
                TextWordBreak = false
            });

            return subItems;
        }

        protected override void UpdateSubItems(ListView.Item InItem, int InIndex, PlayerState InPS)
        {
            // Rows whose state is not a CTF_PlayerState keep their current text.
            CTF_PlayerState pi = InPS as CTF_PlayerState;
            if (pi == null)
            {
                return;
            }

            Color color = SharedCore.GameState.TeamList[pi.TeamIndex].Color;
            InItem.SubItems[0].ForeColor = color;
            InItem.SubItems[0].Text = pi.PlayerName;

            // Index 1 is the inserted score, and the base's second sub-item moved to index 2. The
            // ready label appended last is read through index 3.
            InItem.SubItems[1].Text = pi.Score.ToString();
            InItem.SubItems[2].Text = ((int)pi.Ping).ToString() + " ms";
            InItem.SubItems[3].Text = pi.IsReady ? CubyColor.Green.ToString("C") + YesText : CubyColor.Red.ToString("C") + NoText;
        }

        protected override void AddColumns(ListView InView, string InNameText)
        {
            base.AddColumns(InView, InNameText);

            // Both columns are 48 wide and centered; their positions must match CreateSubItems.
            InView.Columns.Insert(1, new AutoSizeColumn(ScoreText, 48, EContentAlignment.MiddleCenter));
            InView.Columns.Add(new AutoSizeColumn(ReadyText, 48, EContentAlignment.MiddleCenter));
        }
    }
}
