/// <summary>
/// Projectile kinds: ARROW is 0, CANNONBALL is 1 and _NONE is 255.
/// </summary>
public enum ProjectileID
{
	ARROW,
	CANNONBALL,
	_NONE = 255
}
