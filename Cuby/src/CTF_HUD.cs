/*
 * Builds the HUD's team score line from the replicated team list: each team's score appears in its
 * color, followed by "(!)" while its flag is away from its base.
 */
using dalbeVia.Forms;
using System;
using System.Collections.Generic;

namespace Cuby
{
    public class CTF_HUD : HUD
    {
        protected override bool ShowTimer
        {
            get { return true; }
        }

        protected override bool ShowTeamScores
        {
            get { return true; }
        }

        public CTF_HUD(Desktop InDesktop) : base(InDesktop)
        {
        }

        protected override string GetTeamScoreText()
        {
            List<Team> teams = SharedCore.GameState?.TeamList;
            // With no list or a single team, no score line is shown.
            if (teams == null || teams.Count <= 1)
            {
                return string.Empty;
            }

            string teamScoreText = string.Empty;
            // The loop casts every team to CTF_Team, so the list must contain only that type.
            foreach (CTF_Team ctfTeam in teams)
            {
                teamScoreText += $" {CubyColor.White.ToString("C")}: {ctfTeam.Color.ToString("C")}{ctfTeam.Score}";
                if (ctfTeam.IsFlagTaken)
                {
                    teamScoreText += "(!)";
                }
            }

            // Each entry starts with a space, the white color code and ": ". Substring(7) removes
            // that separator from the first entry, so the line begins with the first team's
            // colored score.
            teamScoreText = teamScoreText.Substring(7);
            return teamScoreText;
        }
    }
}
