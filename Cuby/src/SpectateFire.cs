/*
 * Firing calls SpectateNextPlayer on the weapon as a SpectatorWeapon, then resets NextFireTime and
 * IsFiring.
 */
using dalbeVia;

namespace Cuby
{
    public class SpectateFire : WeaponFire
    {
        public SpectateFire(Weapon InWeapon)
            : base(InWeapon)
        {
        }

        public override void Fire()
        {
            (Weapon as SpectatorWeapon).SpectateNextPlayer();
            NextFireTime = 0.0f;
            IsFiring = false;
        }
    }
}
