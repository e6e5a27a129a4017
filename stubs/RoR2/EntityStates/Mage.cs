// Stand-in for Risk of Rain 2 (EntityStates): the Artificer states the mod reads.
namespace EntityStates.Mage.Weapon;

public class FireFireBolt : EntityState { }
public class BaseChargeBombState : EntityState { public float baseDuration; }
public class BaseThrowBombState : EntityState { }
public class Flamethrower : EntityState { }
public class FireEarthShards : EntityState { public static float maxSpread, maxNoise; }
