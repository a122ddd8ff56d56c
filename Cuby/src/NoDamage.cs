/*
 * Damage kind whose death sound is always empty, whatever is passed.
 */
namespace Cuby
{
    public sealed class NoDamage : DamageType
    {
        public override string ModifyDeathSound(string InDeathSound)
        {
            return string.Empty;
        }
    }
}
