// Stand-in for Risk of Rain 2 (EntityStates): the Railgunner states the mod reads.
namespace EntityStates.Railgunner.Weapon;

public class FirePistol : EntityState { public float baseInaccuracyDegrees; }
public class BaseWindupSnipe : EntityState { }
public class BaseChargeSnipe : EntityState { }
public class BaseFireMine : EntityState { }
