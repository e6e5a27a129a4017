// Stand-in for Risk of Rain 2 (EntityStates): the Bandit states the mod reads.
namespace EntityStates.Bandit2.Weapon;

/// <summary>
/// Unlike the game's states, these empty bodies fire nothing and only carry fields.
/// </summary>
public class FireShotgun2 : GenericBulletBaseState { public float minFixedSpreadYaw, maxFixedSpreadYaw; }
public class Bandit2FireRifle : GenericBulletBaseState { }
public class Bandit2FireShiv : EntityState { }
public class BasePrepSidearmRevolverState : EntityState { }
public class PrepSidearmSkullRevolver : BasePrepSidearmRevolverState { }
public class PrepSidearmResetRevolver : BasePrepSidearmRevolverState { }
public class BaseFireSidearmRevolverState : EntityState { public float maxSpread; }
public class FireSidearmSkullRevolver : BaseFireSidearmRevolverState { }
public class FireSidearmResetRevolver : BaseFireSidearmRevolverState { }
