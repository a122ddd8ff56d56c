/*
 * Fire mode with a FireDelay of 1.0 that spawns an InstaBeam from the owning pawn's view position
 * along its root component's forward vector. It fires nothing when the owner is not a pawn.
 */
using dalbeVia;
using System.Numerics;

namespace Cuby
{
    public class InstaFire : WeaponFire
    {
        public InstaFire(Weapon InWeapon) : base(InWeapon)
        {
            FireDelay = 1.0f;
        }

        public override void Fire()
        {
            if(Weapon.Owner is Pawn OwnerPawn)
            {
                OwnerPawn.GetView(out Vector3 StartView, out Quaternion _);
                Weapon.Spawn<InstaBeam>(OwnerPawn, StartView, OwnerPawn.RootComponent.Transform.Forward);
            }
        }
    }
}
