// Stand-in for Risk of Rain 2 (EntityStates): the Drifter states the mod reads.
namespace EntityStates.Drifter;

public class AimMagicBag : EntityState { public float shotgunConeAngle; }
public class Cleanup : EntityState { public float shotgunConeAngle; }
public class AimRepossess : EntityState { }
