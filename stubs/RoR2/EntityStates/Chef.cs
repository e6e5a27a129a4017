// Stand-in for Risk of Rain 2 (EntityStates): the CHEF states the mod reads.
namespace EntityStates.Chef;

public class Dice : EntityState { }
public class Sear : EntityState { public static float maxSpread; }
public class IceBox : EntityState { }
public class Glaze : EntityState { public static float xDeviationSpread; }
public class RolyPoly : EntityState { public float gearCharge; }
