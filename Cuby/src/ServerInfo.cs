/*
 * Describes a server for listing: its endpoint, name, map, player and spectator counts and limits,
 * plus lists of settings and players. The buffer constructor and ToBuffer are mirror images, so a
 * buffer written by ToBuffer reads back into an equal object. Adding or reordering a field on one
 * side without the other shifts every later read.
 */
using dalbeVia.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Cuby
{
    public class ServerInfo
    {
        public IPEndPoint RemoteEP;
        public float Ping;

        //Server Info
        public string Name;
        public string MapName;

        //Player Info
        public byte NumPlayers;
        public byte MaxPlayers;
        public byte NumSpectators;
        public byte MaxSpectators;

        public List<SettingInfo> Settings;
        public List<PlayerInfo> Players;

        public ServerInfo()
        {
            Settings = new List<SettingInfo>();
            Players = new List<PlayerInfo>();
        }

        /// <summary>
        /// Reads fields in exactly the order ToBuffer appends them; the endpoint and ping are not
        /// part of the buffer and stay unset.
        /// </summary>
        public ServerInfo(NetBuffer Buffer)
            :this()
        {
            Name = Buffer.ReadString();
            MapName = Buffer.ReadString();
            NumPlayers = Buffer.ReadByte();
            MaxPlayers = Buffer.ReadByte();
            NumSpectators = Buffer.ReadByte();
            MaxSpectators = Buffer.ReadByte();

            // Each list is prefixed by a one-byte count. For example, a count of 2 is followed by
            // four strings, a name and a value for each setting.
            byte SettingNum = Buffer.ReadByte();
            for (int i = 0; i < SettingNum; i++)
            {
                Settings.Add(new SettingInfo { Name = Buffer.ReadString(), Value = Buffer.ReadString() });
            }

            byte PlayerNum = Buffer.ReadByte();
            for (int i = 0; i < PlayerNum; i++)
            {
                Players.Add(new PlayerInfo { Name = Buffer.ReadString(), Ping = Buffer.ReadSingle() });
            }
        }

        public NetBuffer ToBuffer()
        {
            NetBuffer Output = new NetBuffer();

            Output.AppendString(Name);
            Output.AppendString(MapName);
            Output.AppendByte(NumPlayers);
            Output.AppendByte(MaxPlayers);
            Output.AppendByte(NumSpectators);
            Output.AppendByte(MaxSpectators);

            // The count is cast to a byte to match the single-byte count the reader expects.
            Output.AppendByte((byte)Settings.Count);
            foreach (var v in Settings)
            {
                Output.AppendString(v.Name);
                Output.AppendString(v.Value);
            }

            Output.AppendByte((byte)Players.Count);
            foreach (var v in Players)
            {
                Output.AppendString(v.Name);
                Output.AppendSingle(v.Ping);
            }

            return Output;
        }
    }
}
