/*
 * Player controller for the catch mode, making its players use CatchPlayerState so CatchGame can
 * read and set the IsCatcher flag.
 */
namespace Cuby
{
    public class CatchPlayer : WarmupPlayer
    {
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            PlayerStateClass = typeof(CatchPlayerState);
        }

        /// <summary>
        /// Reports success for any requested render mode without passing it to the base class.
        /// </summary>
        public override bool SetRenderMode(byte InRenderMode)
        {
            return true;
        }
    }
}
