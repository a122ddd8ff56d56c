/*
 * Runs a catch-and-run mode on top of the warmup game: each round one player is drawn at random as
 * catcher and spawned with CatchPawn, while the others play as RunnerPawn. CatcherList is the pool
 * of players who have not yet been catcher this game, and PreviousCatcherList records the GUIDs of
 * those who have. StartGame fills the pool, each StartNextRound draws one player from it, and
 * EndGame runs once the pool is empty. A round ends on the time limit, when the catcher leaves, or
 * when CheckNoRunners finds no player state left unflagged. Join and leave handlers keep the pool
 * in step with players arriving, leaving or switching to spectator.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;

namespace Cuby
{
    public class CatchGame : WarmupGame
    {
        /// <summary>
        /// When true, a caught runner is made a catcher and respawned where it was caught, so
        /// catchers multiply during a round; when false nothing beyond the death happens in
        /// RunnerCaught.
        /// </summary>
        [ConfigVariable]
        protected bool CatchSpread;

        /// <summary>
        /// Players still waiting for a turn as catcher in the current game; null outside a game,
        /// which the join and leave handlers use to ignore events.
        /// </summary>
        protected List<CatchPlayer> CatcherList;
        /// <summary>
        /// GUIDs of players already drawn as catcher, so reconnecting or leaving spectator mode
        /// does not put them back in the pool.
        /// </summary>
        protected List<string> PreviousCatcherList;

        /// <summary>
        /// The player drawn for the current round; CatchAndRun_CheckLeave compares against it to
        /// restart the round when this player leaves.
        /// </summary>
        protected CatchPlayer CurrentCatcher;

        public override Type WorldClass { get { return typeof(CatchWorld); } }
        public override Type GameStateClass { get { return typeof(CatchGameState); } }

        public override Type PlayerClass { get { return typeof(CatchPlayer); } }
        public override Type DefaultSpectatorPawnClass { get { return typeof(SpectatorPawn); } }

        public override Type DefaultPawnClass { get { return typeof(UT_Pawn); } }

        /// <summary>
        /// Null if State is not a CatchGameState; GameStateClass asks for that type.
        /// </summary>
        public CatchGameState CatchState { get { return State as CatchGameState; } }

        public CatchGame() : base()
        {
            Name = "Catch And Run";
        }

        public override void SetConfigDefaults()
        {
            base.SetConfigDefaults();

            // Rounds last 180 seconds by default, since OnTimeLimitReached starts the next round
            // rather than ending the game.
            TimeLimitSeconds = 180;
            CatchSpread = false;
        }

        public override void OnTimeLimitReached()
        {
            StartNextRound();
        }

        public override void PlayerJoined(Player InPlayer)
        {
            // Outside warmup, a player joining mid-game without a pawn class is made a runner;
            // SetCatcher replaces this at the next round start.
            if(!CatchState.IsWarmup && InPlayer.PawnClass == null)
            {
                InPlayer.PawnClass = typeof(RunnerPawn);
            }

            base.PlayerJoined(InPlayer);
        }

        public override void PawnDied(DamageType InDamageType, Player InKilled, Player InKiller)
        {
            base.PawnDied(InDamageType, InKilled, InKiller);

            // The leave check only acts on a player that is no longer connected or has become a
            // spectator; other deaths fall through it.
            CatchAndRun_CheckLeave(InKilled);
        }

        public virtual void RunnerCaught(RunnerPawn InRunner, CatchPawn InCatcher)
        {
            // The cast can fail, so the result is null-checked before the player is turned into a
            // catcher.
            var runner = InRunner.Controller as CatchPlayer;

            // LavaDamage is not NoDamage, so ScoreKill takes a point from the caught runner; the
            // catcher's player is passed as killer.
            InRunner.Die<LavaDamage>(InCatcher.Controller as CatchPlayer, CatchSpread);

            if (runner != null && CatchSpread)
            {
                // The caught player is flagged catcher, its pawn class becomes CatchPawn, and it
                // respawns at the runner's position and rotation.
                SetCatcher(runner, true);
                SpawnPawn(runner, InRunner.Position, InRunner.Rotation);
            }

            // Example: with three players and CatchSpread on, once the catcher has caught both
            // runners all three states are catchers and the next round starts.
            CheckNoRunners();
        }

        protected override void SetupGame()
        {
            base.SetupGame();

            // Both connecting and changing spectator state can add a player to the catcher pool
            // mid-game.
            PlayerState.PlayerConnected += CatchAndRun_CheckJoin;
            PlayerState.SpectatorChanged += CatchAndRun_CheckJoin;
        }

        protected override void Dispose(bool InDisposing)
        {
            base.Dispose(InDisposing);

            // Removes the handlers added in SetupGame so the disposed game stops reacting to
            // player events.
            PlayerState.PlayerConnected -= CatchAndRun_CheckJoin;
            PlayerState.SpectatorChanged -= CatchAndRun_CheckJoin;
        }

        protected override void ScoreKill(DamageType InDamageType, Player InKilled, Player InKiller)
        {
            base.ScoreKill(InDamageType, InKilled, InKiller);

            // Outside warmup every death except the NoDamage kills done at round start costs the
            // victim one point, so being caught lowers a score.
            if(!CatchState.IsWarmup && InKilled.PlayerState != null && InDamageType.GetType() != typeof(NoDamage))
            {
               InKilled.PlayerState.Score--;
            }
        }

        protected override void StartGame()
        {
            // Both lists are rebuilt each game; their being non-null is what the event handlers
            // treat as a running game.
            CatcherList = new List<CatchPlayer>();
            PreviousCatcherList = new List<string>();

            foreach(CatchPlayerState playerState in SharedCore.PlayerStates)
            {
                // Scores reset for every state, spectators included, before the pool is filled.
                playerState.Score = 0;

                if (playerState.IsSpectator)
                {
                    continue;
                }

                bool alreadyExists = false;

                // Player states sharing a GUID are pooled once, so the same GUID cannot get two
                // turns as catcher.
                foreach (CatchPlayer existing in CatcherList)
                {
                    if (existing.PlayerState != null && existing.PlayerState.GUID == playerState.GUID)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (alreadyExists)
                {
                    continue;
                }

                // The pool holds the owning players, not their states.
                CatchPlayer runner = playerState.Owner as CatchPlayer;
                CatcherList.Add(runner);
            }

            StartNextRound();
        }

        protected override void EndGame()
        {
            base.EndGame();

            // Clearing the lists makes CatchAndRun_CheckJoin and CatchAndRun_CheckLeave ignore
            // events until the next StartGame.
            CatcherList = null;
            PreviousCatcherList = null;
            CurrentCatcher = null;

            ResetTimer();

            foreach (CatchPlayerState playerState in SharedCore.PlayerStates)
            {
                // Unflags every player so no catcher tint remains on the scoreboard after the
                // game.
                playerState.IsCatcher = false;
            }

            ServerCore.Game.BroadCast("GAME ENDED!");

            List<PlayerState> playerStates = new List<PlayerState>();

            foreach(PlayerState playerState in SharedCore.PlayerStates)
            {
                if(!playerState.IsSpectator)
                {
                    playerStates.Add(playerState);
                }
            }

            // With only spectators connected no winner is announced.
            if(playerStates.Count > 0)
            {
                // The first entry after sorting by PlayerState's own ordering is taken as the
                // winner.
                playerStates.Sort();

                string winner = playerStates[0].PlayerName;
                int winnerScore = playerStates[0].Score;

                // Following entries with the same score are appended as tied winners, stopping at
                // the first different score; scores 5, 5, 3 give two names.
                for (int i = 1; i < playerStates.Count; i++)
                {
                    PlayerState ps = playerStates[i];
                    if(ps.Score != winnerScore)
                    {
                        break;
                    }
                    winner += $", {ps.PlayerName}";
                }
                ServerCore.Game.BroadCast($"Winner(s): {winner}");
            }

            RestartWarmup();
        }

        /// <summary>
        /// Draws a random player from the pool and removes it, so each pooled player is catcher at
        /// most once per game; returns null once the pool is empty, which StartNextRound treats as
        /// the end of the game.
        /// </summary>
        protected virtual CatchPlayer GetNextCatcher()
        {
            if (CatcherList.Count == 0)
            {
                return null;
            }

            int index = SharedCore.Random.Next(0, CatcherList.Count);
            CatchPlayer player = CatcherList[index];

            CatcherList.RemoveAt(index);

            // The GUID is kept so the join and leave handlers know this player has already had a
            // turn.
            if (player.PlayerState != null)
            {
                PreviousCatcherList.Add(player.PlayerState.GUID);
            }

            return player;
        }

        /// <summary>
        /// Changes both the replicated IsCatcher flag and the pawn class used at the next spawn;
        /// null players and spectators are left unchanged.
        /// </summary>
        protected virtual void SetCatcher(CatchPlayer InPlayer, bool InIsCatcher)
        {
            if (InPlayer == null) return;

            var playerState = InPlayer.PlayerState as CatchPlayerState;
            if (playerState != null && !playerState.IsSpectator)
            {
                InPlayer.PawnClass = InIsCatcher ? typeof(CatchPawn) : typeof(RunnerPawn);
                playerState.IsCatcher = InIsCatcher;
            }
        }

        protected virtual void StartNextRound()
        {
            ResetTimer();
            CurrentCatcher = GetNextCatcher();

            // An empty pool ends the game instead of starting a round.
            if (CurrentCatcher == null)
            {
                EndGame();
                return;
            }

            // Every non-spectator pawn is killed with NoDamage first, which ScoreKill does not
            // penalise, so the round starts from fresh spawns.
            foreach (CatchPlayer player in SharedCore.Players)
            {
                if(player.PlayerState.IsSpectator)
                {
                    continue;
                }

                player.Pawn?.Die<NoDamage>(null, true);
            }

            // Roles are assigned for every player, but SetCatcher ignores spectators and only
            // non-spectators are spawned, each with the pawn class just set.
            foreach (CatchPlayer player in SharedCore.Players)
            {
                SetCatcher(player, player == CurrentCatcher);

                if (player.PlayerState.IsSpectator)
                {
                    continue;
                }

                SpawnPawn(player);
            }

            // Tells all clients who the catcher is, using CatchMessage's Catcher text.
            ServerCore.Game.BroadCastLocalizedMessage<CatchMessage>(
                (int)CatchMessage.ID.Catcher, CurrentCatcher.PlayerState, null, null, null);

            // The round's time limit starts only after everyone has respawned.
            RestartTimer();
        }

        /// <summary>
        /// Starts the next round once no player state is left without the catcher flag; it returns
        /// at the first unflagged state found.
        /// </summary>
        protected virtual void CheckNoRunners()
        {
            // Check if there are any normal players left
            foreach (CatchPlayerState playerState in SharedCore.PlayerStates)
            {
                if (!playerState.IsCatcher)
                {
                    return;
                }
            }

            StartNextRound();
        }

        /// <summary>
        /// Puts a newly connected or newly active player into the pool during a game, unless it is
        /// a spectator, no game is running, or its GUID has already been catcher.
        /// </summary>
        private void CatchAndRun_CheckJoin(object InSender, EventArgs InArgs)
        {
            CatchPlayerState CatchPS = InSender as CatchPlayerState;

            if (CatchPS == null ||
                CatchPS.IsSpectator ||
                CatcherList == null ||
                PreviousCatcherList.Any(X => X == CatchPS.GUID))
            {
                return;
            }

            CatchPlayer player = CatchPS.Owner as CatchPlayer;

            if (player != null)
            {
                CatcherList.Add(player);
            }
        }

        /// <summary>
        /// Handles a player who has disconnected or become a spectator during a game; connected,
        /// active players return early.
        /// </summary>
        private void CatchAndRun_CheckLeave(Player InPlayer)
        {
            if (CatcherList == null) return;

            CatchPlayer player = InPlayer as CatchPlayer;
            if(player == null)
            {
                return;
            }

            CatchPlayerState CatchPS = player.PlayerState as CatchPlayerState;
            if(CatchPS == null || (player.NetOwner.Status == ENetStatus.Connected && !CatchPS.IsSpectator))
            {
                return;
            }

            // If the leaving player was this round's catcher, a new round is drawn immediately.
            if (InPlayer == CurrentCatcher)
            {
                StartNextRound();
            }

            // CatcherList is checked again because StartNextRound may have ended the game and
            // cleared it; players who already had their turn are no longer in the pool.
            if (CatcherList == null || PreviousCatcherList.Any(X => X == CatchPS.GUID))
            {
                return;
            }
            CatcherList.Remove(player);
        }
    }
}
