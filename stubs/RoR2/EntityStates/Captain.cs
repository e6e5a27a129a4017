// Stand-in for Risk of Rain 2 (EntityStates): the Captain states the mod reads.
namespace EntityStates.Captain.Weapon;

public class ChargeCaptainShotgun : EntityState { }
public class FireCaptainShotgun : GenericBulletBaseState { }
public class FireTazer : EntityState { }
public class CallSupplyDropBase : EntityState { }
