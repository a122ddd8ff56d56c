using System;

namespace Cuby
{
    /// <summary>
    /// Provides information about a player status change.
    /// </summary>
    public class PlayerStateEventArgs : EventArgs
    {
		/// <summary>
		/// The PlayerState that sent this call.
		/// </summary>
		public PlayerState PlayerState { get; private set; }

        /// <summary>
        /// Carries the state that changed, which is also the sender of every PlayerState event.
        /// </summary>
        public PlayerStateEventArgs(PlayerState InPS)
        {
            PlayerState = InPS;
        }
    }
}
