/*
 * Firing calls SpectateSelf(false) on the weapon as a SpectatorWeapon, then resets NextFireTime
 * and IsFiring.
 */
using dalbeVia;

namespace Cuby
{
    public class FreeFlightFire : WeaponFire
    {
        public FreeFlightFire(Weapon InWeapon)
            : base(InWeapon)
        {
        }

        public override void Fire()
        {
            (Weapon as SpectatorWeapon).SpectateSelf(false);
            NextFireTime = 0.0f;
            IsFiring = false;
        }
    }
}
