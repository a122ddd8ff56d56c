/*
 * Damage kind with no overrides; every DamageType behavior applies unchanged.
 */
namespace Cuby
{
    public sealed class SpaceDamage : DamageType
    {
    }
}
