using dalbeVia;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby
{
	/// <summary>
	/// Actor that's in charge of warmup rules and data.
	/// </summary>
	public abstract class WarmupGameState : GameState
	{
		#region NETWORK VARIABLES

		/// <summary>
		/// Current count of end warmup countdown.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable, RepNotify = nameof(EndWarmupCounterRep))]
		public int EndWarmupCounter { get; set; }

		/// <summary>
		/// Is the gamemode currently in a warmup state? If so, block certain things from occurring.
		/// </summary>
		[NetVariable(SendType = ENetSendType.Reliable)]
		public bool IsWarmup { get; set; }
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Name of sound to play when counting for ending warmup.
		/// </summary>
		public string EndWarmupCountSoundName { get; protected set; }
		#endregion

		#region METHODS

		#region HANDLERS

		/// <summary>
		/// Get called on clients when the end warmup counter replicates.
		/// </summary>
		protected virtual void EndWarmupCounterRep(object InLastValue)
		{
			// A zero count plays no sound, so clients hear only the numbers above zero. Nothing
			// plays on a server with no local player either.
			if (EndWarmupCounter > 0 && GameCore.Player != null && !string.IsNullOrEmpty(EndWarmupCountSoundName))
			{
				GameCore.Player.ClientMessage($"{EndWarmupCounter}...");
				GameCore.Player.PlaySound(EndWarmupCountSoundName, 1.0f, true);
			}
		}
		#endregion
		#endregion

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			IsWarmup = true;
			EndWarmupCountSoundName = "Content/Sounds/Game/Count.ogg";
		}
	}
}
