/*
 * Damage type that InstaBeam passes to Die when a beam kills.
 */
using dalbeVia;

namespace Cuby
{
    public class InstaDamage : DamageType
    {
        public InstaDamage() : base() {}
    }
}
