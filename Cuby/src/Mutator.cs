/*
 * Base class for game add-ons. GameMode creates each one with itself as the constructor argument
 * and calls these hooks on joins, leaves, spawns, kills and server-info queries. Every hook does
 * nothing here, so subclasses override only the ones they need.
 */
using dalbeVia;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net.Replication;

namespace Cuby
{
	public class Mutator : ICubyConfigClass
	{
		private readonly GameMode _Game;

		public Mutator(GameMode InGame)
		{
			_Game = InGame;
		}

		public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase { SharedCore.SetConfigDefaults(this, InManager); }
		public virtual void SetConfigDefaults() { }
		public virtual void SetLanguageDefaults() { }
		public virtual void PlayerJoined(Player InPlayer) { }
		public virtual void PlayerLeaving(Player InPlayer) { }
		public virtual void GetServerInfo(ref ServerInfo InServerInfo) { }
		public virtual void ScoreKill(DamageType InDamageType, Player InKilled, Player InKiller) { }
		public virtual void SpectatorPawnSpawned(Pawn InPawn) { }
		public virtual void PawnSpawned(Pawn InPawn) { }
	}
}
