/// <summary>
/// Which projectile brasania_rangedWeapon hands to the weapon manager.
/// </summary>
public enum REMOTE_PROJECTILE_TYPE
{
    rpg,
    grenade,
    laser,
    flamer,
    slimer,
    megabusterlaser
}
