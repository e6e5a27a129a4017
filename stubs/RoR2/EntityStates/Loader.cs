// Stand-in for Risk of Rain 2 (EntityStates): the Loader states the mod reads.
namespace EntityStates.Loader;

public class FireHook : EntityState { }
public class ThrowPylon : EntityState { }
public class BaseChargeFist : EntityState { public float baseChargeDuration; }
