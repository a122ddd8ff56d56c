/*
 * Weapon whose first fire mode is InstaFire, placed in group 1.
 */
namespace Cuby
{
    public class InstaRifle : Weapon
    {
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();

            FireModes[0] = new InstaFire(this);
            GroupIndex = 1;
        }
    }
}
