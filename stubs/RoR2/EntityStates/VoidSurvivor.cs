// Stand-in for Risk of Rain 2 (EntityStates): the Void Fiend states the mod reads.
namespace EntityStates.VoidSurvivor.Weapon;

public class FireHandBeam : EntityState { }
public class FireCorruptHandBeam : EntityState { public float maxSpread; }
public class ChargeCorruptHandBeam : EntityState { }
public class ChargeMegaBlaster : EntityState { public float baseDuration; }
public class ReadyMegaBlaster : EntityState { }
public class FireMegaBlasterBase : EntityState { }
public class FireCorruptDisks : EntityState { public float spread; }
