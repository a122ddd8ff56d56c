/*
 * Runs the server-side rules of a two-team capture-the-flag mode on top of the warmup game. Flag
 * blocks and flag actors call ScoreFlag, TakeFlag, DropFlag, ReturnFlag and ResetFlag. Each of
 * these broadcasts a localized message carrying the flag's team index and then refreshes that
 * team's replicated IsFlagTaken through UpdateFlagStatus; the ones that award points do so only
 * while GameStarted is true. StartGame sets GameStarted and EndGame clears it, and pawns spawn
 * only during warmup or while it is set. Ending warmup kills pawns without respawn and resets
 * flags and scores, while ending the game announces the result, restarts warmup and resets flags.
 */
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Cuby
{
    public class CTF_Game : WarmupGame
    {
        /// <summary>
        /// Points added to the capturing player's own score for each capture, 25 by default.
        /// </summary>
        [ConfigVariable]
        private int PlayerScorePerFlagScore;

        [ConfigVariable]
        private int PlayerScorePerFlagReturn;

        [ConfigVariable]
        private int PlayerScorePerFlagTake;

        /// <summary>
        /// Seconds a dropped flag stays on the ground before its FlagActor asks for a reset, 10 by
        /// default; FlagActor reads it when the actor is created.
        /// </summary>
        [ConfigVariable]
        public int FlagResetSeconds { get; private set; }

        public override Type WorldClass
        {
            get { return typeof(CTF_World); }
        }

        public override Type GameStateClass
        {
            get { return typeof(CTF_GameState); }
        }

        public override Type PlayerClass
        {
            get { return typeof(CTF_Player); }
        }

        public override Type DefaultSpectatorPawnClass
        {
            get { return typeof(SpectatorPawn); }
        }

        public override Type DefaultPawnClass
        {
            get { return typeof(CTF_Pawn); }
        }

        /// <summary>
        /// Null when State is not a CTF_GameState.
        /// </summary>
        public CTF_GameState CTF_State
        {
            get { return State as CTF_GameState; }
        }

        /// <summary>
        /// Gates both spawning after warmup and every score award below.
        /// </summary>
        public bool GameStarted { get; private set; }

        public CTF_Game()
        {
            Name = "Capture the flag";
            TeamBasedSpawns = true;
        }

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            FriendlyFireScale = 0;
            TimeLimitSeconds = 600;
            PlayerScorePerFlagScore = 25;
            PlayerScorePerFlagReturn = 5;
            PlayerScorePerFlagTake = 3;
            FlagResetSeconds = 10;
        }

        /// <summary>
        /// After warmup, spawn requests made before StartGame or after EndGame are ignored, so
        /// players wait without a pawn between rounds.
        /// </summary>
        public override void SpawnPawn(Player InPlayer)
        {
            if (WarmupState.IsWarmup || GameStarted)
            {
                base.SpawnPawn(InPlayer);
            }
        }

        public override void SpawnPawn(Player InPlayer, Vector3 InSpawnPosition, Quaternion InSpawnRotation)
        {
            if(WarmupState.IsWarmup || GameStarted)
            {
                base.SpawnPawn(InPlayer, InSpawnPosition, InSpawnRotation);
            }
        }

        /// <summary>
        /// Called from Flag.TryScoreFlag with an enemy flag carried by a pawn that touched its own
        /// team's base. The enemy's home block is reset first, which respawns that flag at its
        /// base, so HasFlag is already true when UpdateFlagStatus clears the enemy team's
        /// IsFlagTaken.
        /// </summary>
        public void ScoreFlag(FlagComponent InFlagComp, PlayerState InPS)
        {
            if (InFlagComp == null)
            {
                throw new ArgumentNullException(nameof(InFlagComp));
            }

            if (InPS == null)
            {
                throw new ArgumentNullException(nameof(InPS));
            }

            InFlagComp.OwnerBlock.Reset();
            // The message carries the captured flag's team, not the scorer's.
            BroadcastFlagMessage(CTF_Message.ID.FlagScored, InFlagComp.TeamIndex, InPS);
            UpdateFlagStatus(InFlagComp);
            InFlagComp.Dispose();

            if (GameStarted)
            {
                InPS.Score += PlayerScorePerFlagScore;
                // The scorer's team gains one capture, separate from the player's points.
                SharedCore.GameState.TeamList[InPS.TeamIndex].Score += 1;
            }
        }

        /// <summary>
        /// Called from FlagComponent.OwnerDisposing when a carrying pawn is disposed. The home
        /// block's HasFlag stays false, so the team remains marked as taken while a new FlagActor
        /// lies at the pawn's last position; no actor is spawned if World is null.
        /// </summary>
        public void DropFlag(FlagComponent InFlagComp)
        {
            if (InFlagComp == null)
            {
                throw new ArgumentNullException(nameof(InFlagComp));
            }

            BroadcastFlagMessage(CTF_Message.ID.FlagDropped, InFlagComp.TeamIndex, InFlagComp.OwnerPawn.PlayerState);
            UpdateFlagStatus(InFlagComp);
            SharedCore.World?.Spawn<FlagActor>(null, InFlagComp.OwnerBlock, InFlagComp.OwnerPawn.Position);
        }

        /// <summary>
        /// Called from FlagActor.Touch when a teammate of the flag touches it on the ground.
        /// Resetting the home block respawns the flag at its base before the status update reads
        /// HasFlag.
        /// </summary>
        public void ReturnFlag(FlagComponent InFlagComp, PlayerState InPS)
        {
            if (InFlagComp == null)
            {
                throw new ArgumentNullException(nameof(InFlagComp));
            }

            if (InPS == null)
            {
                throw new ArgumentNullException(nameof(InPS));
            }

            InFlagComp.OwnerBlock.Reset();
            BroadcastFlagMessage(CTF_Message.ID.FlagReturned, InFlagComp.TeamIndex, InPS);
            UpdateFlagStatus(InFlagComp);

            if (GameStarted)
            {
                InPS.Score += PlayerScorePerFlagReturn;
            }
        }

        /// <summary>
        /// Called from Flag.TryTakeFlag at the base and from FlagActor.TakeFlag for a dropped flag.
        /// The flag state is not changed here, so callers must clear HasFlag first for
        /// UpdateFlagStatus to mark the team's flag as taken.
        /// </summary>
        public void TakeFlag(FlagComponent InFlagComp, PlayerState InPS)
        {
            if (InFlagComp == null)
            {
                throw new ArgumentNullException(nameof(InFlagComp));
            }

            if (InPS == null)
            {
                throw new ArgumentNullException(nameof(InPS));
            }

            BroadcastFlagMessage(CTF_Message.ID.FlagTaken, InFlagComp.TeamIndex, InPS);
            UpdateFlagStatus(InFlagComp);

            if (GameStarted)
            {
                InPS.Score += PlayerScorePerFlagTake;
            }
        }

        /// <summary>
        /// Called by a dropped FlagActor when its countdown ends. A component owned by a pawn is
        /// skipped, so a carried flag is never reset here. flagActor.Reset restores the home block
        /// and disposes the dropped actor before the status update reads HasFlag as true.
        /// </summary>
        public void ResetFlag(FlagComponent InFlagComp)
        {
            if (InFlagComp == null)
            {
                throw new ArgumentNullException(nameof(InFlagComp));
            }

            var flagActor = InFlagComp.Owner as FlagActor;
            if (flagActor == null)
            {
                return;
            }

            BroadcastFlagMessage(CTF_Message.ID.FlagReset, InFlagComp.TeamIndex);
            flagActor.Reset();
            UpdateFlagStatus(InFlagComp);
        }

        /// <summary>
        /// Red is created first and blue second, matching StartRed's team index 0, StartBlue's 1
        /// and CTF_Pawn's red mesh for index 0. The last argument is the flag mesh name that
        /// FlagComponent loads on clients.
        /// </summary>
        protected override void CreateTeams()
        {
            CreateTeam<CTF_Team>(RedText, CubyColor.LightRed, "FlagRed");
            CreateTeam<CTF_Team>(BlueText, CubyColor.LightBlue, "FlagBlue");
        }

        /// <summary>
        /// Non-spectator pawns die without respawn, flags return to their bases and scores are
        /// cleared, so the match starts from zero.
        /// </summary>
        protected override void EndWarmup()
        {
            base.EndWarmup();

            DisposePlayerPawns(true);
            ResetFlags();
            ResetScores();
        }

        protected override void StartGame()
        {
            base.StartGame();

            // Set before spawning because SpawnPawn refuses every request once warmup is over and
            // this is false.
            GameStarted = true;
            foreach (Player player in SharedCore.Players)
            {
                if (player.PlayerState.IsSpectator == false)
                {
                    SpawnPawn(player);
                }
            }
        }

        protected override void EndGame()
        {
            base.EndGame();

            // Cleared first so that flag events during the rest of the teardown award no points.
            GameStarted = false;
            ServerCore.Game.BroadCast("GAME ENDED!");

            List<Team> teams = new List<Team>(State.TeamList);
            if (teams.Count > 0)
            {
                // After sorting, teams[0] is treated as the leader. If no team scores below it,
                // the game is a draw. Example: scores 3, 3 and 1 give two winners and the plural
                // message, while scores 2 and 2 give "DRAW GAME!".
                teams.Sort();

                Team first = teams[0];
                if (teams.Any(X => X.Score < first.Score) == false) //Nobody lost, draw game
                {
                    ServerCore.Game.BroadCast("DRAW GAME!");
                }
                else
                {
                    IEnumerable<Team> winners = teams.Where(X => X.Score == first.Score);
                    string str = string.Empty;
                    foreach (Team winner in winners)
                    {
                        string color = winner.Color.ToString("C");
                        str += $"{color}{winner.Name},";
                    }
                    // Drops the trailing comma; winners always includes first, so str is never
                    // empty here.
                    str = str.Substring(0, str.Length - 1);

                    string white = CubyColor.White.ToString("C");
                    if (winners.Count() == 1)
                    {
                        ServerCore.Game.BroadCast($"{white}Team {str} {white}has won the match!");
                    }
                    else
                    {
                        ServerCore.Game.BroadCast($"{white}Teams {str} {white}have won the match!");
                    }
                }
            }

            RestartWarmup();
            ResetFlags();
        }

        /// <summary>
        /// The extra data is a single byte holding the flag's team index, which
        /// CTF_Message.GetSound reads back to choose between own-team and enemy sounds.
        /// </summary>
        protected void BroadcastFlagMessage(CTF_Message.ID InMessageId, byte InFlagTeamIndex, PlayerState InPS1 = null)
        {
            NetBuffer extraData = new NetBuffer(Array.Empty<byte>());
            extraData.AppendByte(InFlagTeamIndex);

            BroadCastLocalizedMessage<CTF_Message>((int)InMessageId, InPS1, null, null, extraData);
        }

        /// <summary>
        /// IsFlagTaken is the inverse of the home block's HasFlag, so callers must update the block
        /// before calling this. Teams that are not CTF_Team are left alone.
        /// </summary>
        protected void UpdateFlagStatus(FlagComponent InFlagComp)
        {
            CTF_Team team = State.TeamList[InFlagComp.TeamIndex] as CTF_Team;

            if (team != null)
            {
                team.IsFlagTaken = InFlagComp.OwnerBlock.HasFlag == false;
            }
        }

        /// <summary>
        /// FlagActor.Reset spawns a fresh base actor and disposes the old one, so the actors are
        /// copied with ToList before the loop instead of being enumerated from SharedCore.Actors
        /// directly.
        /// </summary>
        protected void ResetFlags()
        {
            var flagActors = SharedCore.Actors.OfType<FlagActor>().ToList();
            foreach (FlagActor flagActor in flagActors)
            {
                flagActor.Reset();
            }
        }

        /// <summary>
        /// Spectators are skipped, and a player without a pawn is skipped by the null-conditional
        /// call.
        /// </summary>
        protected void DisposePlayerPawns(bool InNoRespawn)
        {
            var players = SharedCore.Players.Where(X => X.PlayerState.IsSpectator == false);
            foreach (Player player in players)
            {
                player.Pawn?.Die<NoDamage>(null, InNoRespawn);
            }
        }
    }
}
