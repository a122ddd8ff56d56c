/*
 * Adds console-style commands for switching a creative player's pawn between walk and fly modes
 * and for setting or clearing a personal spawn point. Each command first acts locally, and on the
 * client it is then forwarded through a reliable server call that runs the same logic again on the
 * server. The spawn point is written only inside the server-side handlers, and each change is
 * confirmed to the client with a localized message. ClientCorrectMode goes the other way and lets
 * the server force a movement mode onto the client's pawn.
 */
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System.Numerics;

namespace Cuby
{
    public class CreativePlayer : Player
    {
        /// <summary>
        /// Together with SpawnRotation this is meaningful only while IsSpawnSet is true; a delete
        /// resets it to the zero vector.
        /// </summary>
        public Vector3 SpawnPosition;
        public Quaternion SpawnRotation;
        public bool IsSpawnSet;

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            // Makes the player state created for this player a CreativePlayerState.
            PlayerStateClass = typeof(CreativePlayerState);
        }

        [ExecMethod]
        public bool Walk()
        {
            // The request is forwarded only when the local switch succeeded, so a refused switch
            // never reaches the server. The method reports true in every case.
            if (Pawn?.Movement is HumanPawnMovementComponent m && m.Walk() && IsClient)
                ServerWalk();

            return true;
        }

        [ExecMethod]
        public bool Fly(bool InGhost)
        {
            // InGhost is passed to both the local switch and the server call, so both sides choose
            // the same variant of flying.
            if (Pawn?.Movement is HumanPawnMovementComponent m && m.Fly(InGhost) && IsClient)
                ServerFly(InGhost);

            return true;
        }

        [ExecMethod]
        public bool SetSpawn()
        {
            if (IsClient)
                ServerSetSpawn();

            return true;
        }

        [ExecMethod]
        public bool DeleteSpawn()
        {
            if (IsClient)
                ServerDeleteSpawn();

            return true;
        }

        [NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Client)]
        void ClientCorrectMode(bool InFly, bool InGhost)
        {
            // Outside the client, this sends the call with id 17 to the client. On the client, it
            // applies the mode named by the server.
            if (RepManager.NetMode != ENetMode.Client) NetCall(17, InFly, InGhost);
            else if (Pawn?.Movement is UT_PawnMovementComponent m)
            {
                // Fly takes precedence over ghost, and with neither set the pawn drops back to
                // falling.
                if (InFly)
                    m.Mode = m.FlyMode;
                else if (InGhost)
                    m.Mode = m.GhostMode;
                else
                    m.Mode = m.FallMode;
            }
        }

        [NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Server)]
        void ServerWalk()
        {
            // On the server this re-enters Walk, which applies the switch through the server's own
            // movement component.
            if (RepManager.NetMode != ENetMode.Server) NetCall(21);
            else Walk();
        }

        [NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Server)]
        void ServerFly(bool InGhost)
        {
            if (RepManager.NetMode != ENetMode.Server) NetCall(19, InGhost);
            else Fly(InGhost);
        }

        [NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Server)]
        void ServerSetSpawn()
        {
            if (RepManager.NetMode != ENetMode.Server) NetCall(20);
            else
            {
                // A spawn is refused while crouched or in ghost mode, or when the pawn is missing
                // or uses another movement component; the refusal sends no message.
                if (!(Pawn?.Movement is UT_PawnMovementComponent m) || m.Mode == m.CrouchMode
                    || m.Mode == m.GhostMode)
                    return;

                // Position and rotation come from the server's copy of the pawn, not from anything
                // the client sent.
                IsSpawnSet = true;
                SpawnPosition = Pawn.Position;
                SpawnRotation = Pawn.Rotation;
                ClientLocalizedMessage(typeof(GameMessage), (int)GameMessage.ID.SpawnSet);
            }
        }

        [NetMethod(SendType = ENetSendType.Reliable, Target = ENetMode.Server)]
        void ServerDeleteSpawn()
        {
            // Deleting when no spawn is set does nothing and sends no message.
            if (RepManager.NetMode != ENetMode.Server) NetCall(18);
            else if (IsSpawnSet)
            {
                IsSpawnSet = false;
                SpawnPosition = Vector3.Zero;
                SpawnRotation = Quaternion.Identity;
                ClientLocalizedMessage(typeof(GameMessage), (int)GameMessage.ID.SpawnDeleted);
            }
        }
    }
}
