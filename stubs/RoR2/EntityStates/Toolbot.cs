// Stand-in for Risk of Rain 2 (EntityStates): the MUL-T states the mod reads.
namespace EntityStates.Toolbot;

public class ToolbotDualWieldBase : EntityState { public RoR2.GenericSkill primary2Slot; }
public class FireNailgun : GenericBulletBaseState { }
public class FireSpear : GenericBulletBaseState { }
public class FireGrenadeLauncher : GenericProjectileBaseState { }
