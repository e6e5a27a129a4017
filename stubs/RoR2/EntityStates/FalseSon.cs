// Stand-in for Risk of Rain 2 (EntityStates): the False Son states the mod reads.
namespace EntityStates.FalseSon;

public class LunarSpikes : EntityState { }
public class LunarSpikesShotgun : EntityState { }
public class ClubSwing3 : EntityState { public float baseChargeDuration; }
public class LaserFather : EntityState { public float baseChargeDuration; }
public class LaserFatherCharged : EntityState { }
public class LaserFatherBurstPrep : EntityState { }
public class LaserFatherBurst : EntityState { }
public class MeridiansWillAim : EntityState { }
