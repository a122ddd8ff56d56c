namespace Cuby;

/// <summary>
/// Build weapon fire class.
/// </summary>
public class BuildFire : WeaponFire
{
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InWeapon"> Weapon reference. </param>
	public BuildFire(Weapon InWeapon) : base(InWeapon)
	{
	}

	/// <summary>
	/// Default fire method.
	/// </summary>
	public override void Fire()
	{
		(Weapon as BlockLauncher).BuildBlock();
		// Resets the fire state after each build, so one press places one block and there is no
		// cooldown.
		NextFireTime = 0.0f;
		IsFiring = false;
	}
}
