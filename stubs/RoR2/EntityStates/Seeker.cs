// Stand-in for Risk of Rain 2 (EntityStates): the Seeker states the mod reads.
namespace EntityStates.Seeker;

public class SpiritPunch : EntityState { }
public class SoulSearch : EntityState { }
public class UnseenHand : EntityState { }
public class BaseChargePalmBlast : EntityState { public float baseChargeDuration; }
public class BaseFirePalmBlast : EntityState { }
