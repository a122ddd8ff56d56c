/*
 * Damage kind that always swaps the death sound for a burned sound file.
 */
namespace Cuby
{
    public sealed class LavaDamage : DamageType
    {
        public override string ModifyDeathSound(string InDeathSound)
        {
            return "Content/Sounds/Game/Burned.ogg";
        }
    }
}
