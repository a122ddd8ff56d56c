/*
 * Tracks one player's run through a course: start and finish ticks, the last checkpoint index, the
 * collected checkpoints, and the health and shield at the last checkpoint. The server starts and
 * stops runs, computes the finish time and hands finished runs to TimeTrialsGame. Through
 * ClientStartTimer and ClientStopTimer it replays both events on every client for the named player
 * state. Respawns restore the saved health and shield until the run finishes.
 */
using System;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Config;
using System.Collections.Generic;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
    public class TimeTrialsPlayerState : PlayerState
    {
        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public string CourseName
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public uint CourseVersion
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public long StartTime
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public long FinishTime
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public bool IsRunning
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced, OnlyInitial = true)]
        public bool HasFinished
        {
            get;
            private set;
        }

        [NetVariable(SendType = ENetSendType.UnreliableSequenced)]
        public ushort CheckpointIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Grouped checkpoints that share an index each add to this count, so it can exceed
        /// CheckpointIndex.
        /// </summary>
        public int NumCheckpoints
        {
            get
            {
                return _CollectedCheckpoints.Count;
            }
        }

        public int CheckpointHealth
        {
            get;
            private set;
        }

        public int CheckpointShield
        {
            get;
            private set;
        }

        public TimeTrialsPlayerState()
        {
        }

        public TimeTrialsPlayerState(string InPlayerName, bool InIsGuest, bool InIsSpectator)
            : base(InPlayerName, InIsGuest, InIsSpectator)
        {
        }

        public override void OnPawnPossessed(Pawn InPawn)
        {
            base.OnPawnPossessed(InPawn);

            // Restores the checkpoint snapshot only during an unfinished run with at least one
            // checkpoint, and only for a UT_Pawn.
            if (HasFinished == false
             && _CollectedCheckpoints.Count > 0
             && InPawn is UT_Pawn Pawn)
            {
                Pawn.SetHealth(CheckpointHealth);
                Pawn.SetShield(CheckpointShield);
            }
        }

        /// <summary>
        /// While running, this measures from StartTime against the local UTC clock. Otherwise it
        /// returns FinishTime, which is 0 after a cancelled run or before any run.
        /// </summary>
        public TimeSpan GetTrialTime()
        {
            if (IsRunning == false)
            {
                return TimeSpan.FromTicks(FinishTime);
            }

            return TimeSpan.FromTicks(DateTime.UtcNow.Ticks - StartTime);
        }

        /// <summary>
        /// Resets the run for a non-empty course and ignores spectators. On a client it only resets
        /// local state, so a start replayed there counts from the client's own clock.
        /// </summary>
        public void StartTimer(string InCourseName, uint InCourseVersion)
        {
            if (string.IsNullOrEmpty(InCourseName))
            {
                throw new ArgumentException("InCourseName");
            }
            if (IsSpectator)
            {
                return;
            }

            _CollectedCheckpoints.Clear();

            CourseName = InCourseName;
            CourseVersion = InCourseVersion;
            StartTime = DateTime.UtcNow.Ticks;
            FinishTime = 0;
            CheckpointIndex = 0;

            IsRunning = true;
            HasFinished = false;

            if (IsServer == false)
            {
                return;
            }

            // The server forwards the start to every player's state, so each client restarts this
            // player's timer.
            foreach (Player Player in SharedCore.Players)
            {
                TimeTrialsPlayerState PS = Player.PlayerState as TimeTrialsPlayerState;
                PS.ClientStartTimer(this, CourseName, CourseVersion);
            }
        }

        /// <summary>
        /// A cancelled run leaves FinishTime at 0 and HasFinished false and records nothing. On a
        /// client only IsRunning is cleared, and the finish time arrives through ClientStopTimer.
        /// </summary>
        public void StopTimer(bool WasCancelled = false)
        {
            if (IsRunning == false)
            {
                return;
            }

            IsRunning = false;

            if (IsServer == false)
            {
                return;
            }

            FinishTime = WasCancelled ? 0 : DateTime.UtcNow.Ticks - StartTime;
            HasFinished = WasCancelled == false;

            if (WasCancelled == false)
            {
                (ServerCore.Game as TimeTrialsGame)?.ProcessMapRecord(this, CourseName, CourseVersion, FinishTime);
            }

            foreach (Player Player in SharedCore.Players)
            {
                TimeTrialsPlayerState PS = Player.PlayerState as TimeTrialsPlayerState;
                PS.ClientStopTimer(this, FinishTime);
            }
        }

        /// <summary>
        /// A checkpoint is reachable if it belongs to the current course and is either the next
        /// index, or the current index when grouped. It must also not be collected yet.
        /// Grouped checkpoints of the same index can therefore all be taken, in any order.
        /// </summary>
        public bool CanReachCheckpoint(CourseCheckpoint InCheckpoint)
        {
            if (InCheckpoint == null)
            {
                throw new ArgumentNullException("InCheckpoint");
            }
            if (InCheckpoint.CourseName == CourseName)
            {
                // With CheckpointIndex 2, index 3 is reachable, and so is a grouped index 2 not
                // yet collected. A fresh run at 0 accepts index 1 or a grouped 0.
                if (InCheckpoint.Index == CheckpointIndex + 1
                 || (InCheckpoint.IsGrouped && InCheckpoint.Index == CheckpointIndex))
                {
                    return _CollectedCheckpoints.Contains(InCheckpoint) == false;
                }
            }
            return false;
        }

        public void CheckpointReached(CourseCheckpoint InCheckpoint)
        {
            if (InCheckpoint == null)
            {
                throw new ArgumentNullException("InCheckpoint");
            }

            CheckpointIndex = InCheckpoint.Index;
            _CollectedCheckpoints.Add(InCheckpoint);

            // The snapshot is taken only when the owner is a Player with a UT_Pawn; otherwise the
            // earlier values stay.
            UT_Pawn Pawn = (Owner as Player)?.Pawn as UT_Pawn;
            if (Pawn != null)
            {
                CheckpointHealth = Pawn.Health;
                CheckpointShield = Pawn.Shield;
            }
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            CourseName = string.Empty;
            _CollectedCheckpoints = new HashSet<CourseCheckpoint>();
        }

        protected override void OnSpectatorChanged()
        {
            base.OnSpectatorChanged();

            // A spectator switch on the server cancels any running run without recording it.
            if (IsServer)
            {
                StopTimer(true);
            }
        }

        private HashSet<CourseCheckpoint> _CollectedCheckpoints;

        [NetMethod(Target = ENetMode.Client, SendType = ENetSendType.UnreliableSequenced)]
        public void ClientStartTimer(TimeTrialsPlayerState InPS, string InCourseName, uint InCourseVersion)
        {
            // Outside client mode the arguments are passed to NetCall instead of running here; in
            // client mode the start is replayed on the named state.
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(0, InPS, InCourseName, InCourseVersion);
                return;
            }

            InPS?.StartTimer(InCourseName, InCourseVersion);
        }

        [NetMethod(Target = ENetMode.Client, SendType = ENetSendType.UnreliableSequenced)]
        public void ClientStopTimer(TimeTrialsPlayerState InPS, long InServerFinishTime)
        {
            if (RepManager.NetMode != ENetMode.Client)
            {
                NetCall(1, InPS, InServerFinishTime);
                return;
            }

            // A negative finish time is ignored. Otherwise the server's value becomes the finish
            // time, which StopTimer never sets on clients.
            if (InPS == null || InServerFinishTime < 0)
            {
                return;
            }
            InPS.IsRunning = false;
            InPS.FinishTime = InServerFinishTime;
        }
    }
}
