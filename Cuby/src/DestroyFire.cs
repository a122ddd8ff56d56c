/*
 * A fire mode that destroys a block through its BlockLauncher, then clears NextFireTime and
 * IsFiring.
 */
using dalbeVia;

namespace Cuby
{
    public class DestroyFire : WeaponFire
    {
        public DestroyFire(Weapon InWeapon) : base(InWeapon)
        {
        }

        public override void Fire()
        {
            (Weapon as BlockLauncher).DestroyBlock();

            NextFireTime = 0;
            IsFiring = false;
        }
    }
}
