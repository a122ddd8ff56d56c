/*
 * Turns a numeric message switch, up to two player states, an optional type and a network buffer
 * into display text. GetParsedText asks the subclass for a format template through GetText and for
 * its arguments through GetFormatters, then merges them with String.Format. DeathMessage picks a
 * damage type's killed or suicide text and tints it lime. GameMessage maps each ID to its own
 * localizable string and reads extra arguments from the buffer for a few IDs. Templates default to
 * empty, so a message that is never set formats to an empty string.
 */
using System;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Net;

namespace Cuby
{
	public class DeathMessage : LocalizedMessage
	{
		public enum ID
		{
			Killed,
			Suicide
		}

		/// <summary>
		/// Color prefix built once from CubyColor.Lime with the "C" format and reused for every
		/// death message.
		/// </summary>
		private static readonly string LimeText = CubyColor.Lime.ToString("C");

		/// <summary>
		/// Death texts use the base GetFormatters, so {0} is the first player's name and {1} the
		/// second's.
		/// </summary>
		protected override string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			// Only types derived from DamageType carry death texts; a missing or other type falls
			// back to the base, which yields an empty template.
			if (InExtraType == null || !InExtraType.IsSubclassOf(typeof(DamageType)))
				return base.GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
			// A fresh instance is created only to read its KilledText or SuicideText; if the cast
			// gives null, the message is empty.
			DamageType Damage = ObjectManager.CreateInstance(InExtraType) as DamageType;
			if (Damage == null)
				return String.Empty;
			ID DeathID = (ID)InSwitch;
			string StringToken = String.Empty;
			// An InSwitch other than Killed or Suicide leaves the token empty, and no color is
			// added.
			switch (DeathID)
			{
			case ID.Killed:
				StringToken = Damage.KilledText;
				break;
			case ID.Suicide:
				StringToken = Damage.SuicideText;
				break;
			}
			// The prefix is added only to non-empty text, so a damage type with no text produces
			// nothing rather than a lone color code.
			if (StringToken.Length > 0)
				StringToken = LimeText + StringToken;
			return StringToken;
		}
	}

	public class GameMessage : LocalizedMessage
	{
		public enum ID
		{
			JoinedPlayer,
			JoinedSpectator,
			Left,
			BecameSpectator,
			ChangedTeam,
			Kick,
			NoKick,
			Kicked,
			NoSpawn,
			SpawnSet,
			SpawnDeleted,
			Walk,
			Fly,
			Ghost,
			SavingWorld,
			SavedWorld,
			PlayerReady,
			PlayerNotReady,
			AdminLogin,
			AdminLogout
		}

		[LocalizationVariable]
		private string JoinedPlayerText;
		[LocalizationVariable]
		private string JoinedSpectatorText;
		[LocalizationVariable]
		private string LeftText;
		[LocalizationVariable]
		private string BecameSpectatorText;
		[LocalizationVariable]
		private string ChangedTeamText;
		[LocalizationVariable]
		private string KickText;
		[LocalizationVariable]
		private string NoKickText;
		[LocalizationVariable]
		private string KickedText;
		[LocalizationVariable]
		private string NoSpawnText;
		[LocalizationVariable]
		private string SpawnSetText;
		[LocalizationVariable]
		private string SpawnDeletedText;
		[LocalizationVariable]
		private string WalkText;
		[LocalizationVariable]
		private string FlyText;
		[LocalizationVariable]
		private string GhostText;
		[LocalizationVariable]
		private string SavingWorldText;
		[LocalizationVariable]
		private string SavedWorldText;
		[LocalizationVariable]
		private string PlayerReadyText;
		[LocalizationVariable]
		private string PlayerNotReadyText;
		[LocalizationVariable]
		private string AdminLoginText;
		[LocalizationVariable]
		private string AdminLogoutText;

		/// <summary>
		/// The base clears DefaultName first, then every template is cleared, so an ID whose text
		/// is never filled renders as an empty string.
		/// </summary>
		public override void SetLanguageDefaults()
		{
			base.SetLanguageDefaults();
			JoinedPlayerText = JoinedSpectatorText = LeftText = BecameSpectatorText = ChangedTeamText =
				KickText = NoKickText = KickedText = NoSpawnText = SpawnSetText = SpawnDeletedText =
				WalkText = FlyText = GhostText = SavingWorldText = SavedWorldText = PlayerReadyText =
				PlayerNotReadyText = AdminLoginText = AdminLogoutText = String.Empty;
		}

		/// <summary>
		/// Arguments must match each template's placeholders. ChangedTeam gives {0} the player name
		/// and {1} a team name from one byte. Kicked gives {0} the name plus two bytes as {1} and
		/// {2}, read in that order. SavingWorld gives {0} a string from the buffer. Every other ID
		/// uses the base pair of player names.
		/// </summary>
		protected override object[] GetFormatters(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			ID MessageID = (ID)InSwitch;
			switch (MessageID)
			{
			case ID.ChangedTeam:
				// These reads consume InExtraData, so the buffer has to hold the values in exactly
				// this order, and this method runs once per message.
				return new object[] { InPS1?.PlayerName ?? DefaultName, GetTeamName(InExtraData.ReadByte()) };
			case ID.Kicked:
				return new object[] { InPS1?.PlayerName ?? DefaultName, InExtraData.ReadByte(), InExtraData.ReadByte() };
			case ID.SavingWorld:
				return new object[] { InExtraData.ReadString() };
			}
			return base.GetFormatters(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
		}

		protected override string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			// Each ID returns its own template; an unknown value goes to the base, which returns
			// empty.
			ID MessageID = (ID)InSwitch;
			switch (MessageID)
			{
			case ID.JoinedPlayer:
				return JoinedPlayerText;
			case ID.JoinedSpectator:
				return JoinedSpectatorText;
			case ID.Left:
				return LeftText;
			case ID.BecameSpectator:
				return BecameSpectatorText;
			case ID.ChangedTeam:
				return ChangedTeamText;
			case ID.Kick:
				return KickText;
			case ID.NoKick:
				return NoKickText;
			case ID.Kicked:
				return KickedText;
			case ID.NoSpawn:
				return NoSpawnText;
			case ID.SpawnSet:
				return SpawnSetText;
			case ID.SpawnDeleted:
				return SpawnDeletedText;
			case ID.Walk:
				return WalkText;
			case ID.Fly:
				return FlyText;
			case ID.Ghost:
				return GhostText;
			case ID.SavingWorld:
				return SavingWorldText;
			case ID.SavedWorld:
				return SavedWorldText;
			case ID.PlayerReady:
				return PlayerReadyText;
			case ID.PlayerNotReady:
				return PlayerNotReadyText;
			case ID.AdminLogin:
				return AdminLoginText;
			case ID.AdminLogout:
				return AdminLogoutText;
			}
			return base.GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
		}

		/// <summary>
		/// Returns an empty name when the byte is past the end of the team list, for example index
		/// 3 with two teams.
		/// </summary>
		private string GetTeamName(byte InTeamIndex)
		{
			if (InTeamIndex < 0 || InTeamIndex >= SharedCore.GameState.TeamList.Count)
				return String.Empty;
			return SharedCore.GameState.TeamList[InTeamIndex].Name;
		}
	}

	public abstract class LocalizedMessage : ICubyConfigClass
	{
		/// <summary>
		/// Substituted for a player name whenever the matching PlayerState is null.
		/// </summary>
		[LocalizationVariable]
		protected string DefaultName;

		public void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
		{
			SharedCore.SetConfigDefaults(this, InManager);
		}

		public virtual void SetConfigDefaults() { }

		public virtual void SetLanguageDefaults()
		{
			DefaultName = String.Empty;
		}

		/// <summary>
		/// By default a message has no sound and returns an empty string.
		/// </summary>
		public virtual string GetSound(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			return String.Empty;
		}

		public virtual string GetParsedText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			// The template is fetched before the arguments. String.Format then fills {0}, {1} and
			// so on, and throws a FormatException if the template names an index beyond the
			// argument array.
			string MessageText = GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
			object[] MessageVars = GetFormatters(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
			return String.Format(MessageText, MessageVars);
		}

		protected virtual object[] GetFormatters(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			// Default arguments: {0} is InPS1's name and {1} is InPS2's, each falling back to
			// DefaultName when the state is null.
			return new object[] { InPS1?.PlayerName ?? DefaultName, InPS2?.PlayerName ?? DefaultName };
		}

		protected virtual string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, Type InExtraType, NetBuffer InExtraData)
		{
			return String.Empty;
		}
	}
}
