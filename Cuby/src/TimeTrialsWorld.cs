/*
 * Spawn rules for time-trial maps. Players on a course respawn only at the course start that
 * matches their current checkpoint. Players without a course use non-course starts. Default spawns
 * prefer checkpoint 0 of the player's course, then checkpoint 0 of any course, then the base
 * behaviour.
 */
using dalbeVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Cuby
{
    public class TimeTrialsWorld : CubyWorld
    {
        public TimeTrialsWorld()
            :base()
        {
        }

        public TimeTrialsWorld(string InName, string InHashText)
            :base(InName, InHashText)
        {
        }

        public override void GetSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            // Every spawn request goes through the random spawn selection, which applies the
            // IsValidSpawn rules below.
            GetRandomSpawnView(InPS, out OutPosition, out OutRotation);
        }

        protected override bool IsValidSpawn(PlayerStart InStart, PlayerState InPS)
        {
            bool Output = base.IsValidSpawn(InStart, InPS);

            CoursePlayerStart CPStart = InStart as CoursePlayerStart;
            TimeTrialsPlayerState TTPS = InPS as TimeTrialsPlayerState;

            // A null time-trial state also lands here, because its course name reads as null. Such
            // players, and starts the base rejects, may only use non-course starts that the base
            // accepts.
            if (!Output || string.IsNullOrEmpty(TTPS?.CourseName))
            {
                return !(InStart is CoursePlayerStart) && Output;
            }

            if (CPStart == null || TTPS == null)
            {
                return false;
            }

            // Example: a player on course "A" at checkpoint 2 matches only a course start named
            // "A" with index 2, and a finished player matches none.
            return !TTPS.HasFinished && CPStart.CourseName == TTPS.CourseName && CPStart.CheckpointIndex == TTPS.CheckpointIndex;
        }

        protected override void GetDefaultSpawnView(PlayerState InPS, out Vector3 OutPosition, out Quaternion OutRotation)
        {
            List<PlayerStart> Valid = PlayerStarts.Where((X) => IsValidDefaultSpawn(X, InPS)).ToList();

            // Falls back to checkpoint 0 of any course when the player's course has no usable
            // first start.
            if (Valid.Count <= 0)
            {
                Valid = PlayerStarts.Where((X) =>
                {
                    CoursePlayerStart CPStart = X as CoursePlayerStart;
                    return CPStart != null && CPStart.CheckpointIndex == 0;
                }).ToList();
            }

            if (Valid.Count <= 0)
            {
                base.GetDefaultSpawnView(InPS, out OutPosition, out OutRotation);
                return;
            }

            // A uniform pick among the valid starts; the upper bound of Next is exclusive, so
            // Index stays within the list.
            int Index = SharedCore.Random.Next(0, Valid.Count);
            PlayerStart Start = Valid[Index];

            OutPosition = Start.GetStartPosition(this);
            OutRotation = Start.GetStartRotation();
        }

        protected virtual bool IsValidDefaultSpawn(PlayerStart InStart, PlayerState InPS)
        {
            CoursePlayerStart CPStart = InStart as CoursePlayerStart;
            TimeTrialsPlayerState TTPS = InPS as TimeTrialsPlayerState;

            if (CPStart == null || TTPS == null || string.IsNullOrEmpty(TTPS.CourseName))
            {
                return false;
            }

            // Only the first checkpoint of the player's own course counts as a default spawn.
            return CPStart.CourseName == TTPS.CourseName && CPStart.CheckpointIndex == 0;
        }
    }
}
