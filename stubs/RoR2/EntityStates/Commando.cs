// Stand-in for Risk of Rain 2 (EntityStates): the Commando states the mod reads.
namespace EntityStates.Commando.CommandoWeapon;

public class FirePistol2 : EntityState { }
public class FireBarrage : EntityState { public static float maxSpread; }
public class Sabotage : EntityState { public int projectileCount; public float yawSpread, maxSpread; }
