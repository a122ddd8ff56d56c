/*
 * Plain data record for a joining player: hash, name, version, guest and spectator flags.
 */
using System;

namespace Cuby
{
    public class ConnectingPlayer
    {
        public byte[] Hash;
        public string Name;
        public bool IsGuest;
        public string Version;
        public bool IsSpectator;
    }
}
