/*
 * Defines a team that replicates, reliably and in order, the mesh name of its flag and whether
 * that flag is away from its base. CTF_Game sets IsFlagTaken, CTF_HUD reads it, and FlagComponent
 * loads FlagMeshName on clients.
 */
using dalbeVia.Core;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
    public class CTF_Team : Team
    {
        [NetVariable(SendType = ENetSendType.ReliableSequenced)]
        public string FlagMeshName { get; set; }

        [NetVariable(SendType = ENetSendType.ReliableSequenced)]
        public bool IsFlagTaken { get; set; }

        public CTF_Team()
        {
        }

        public CTF_Team(string InName, Color InColor, string InFlagMeshName) : base(InName, InColor)
        {
            FlagMeshName = InFlagMeshName;
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            FlagMeshName = string.Empty;
        }
    }
}
