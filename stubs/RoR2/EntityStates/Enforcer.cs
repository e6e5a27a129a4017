// Stand-in for Risk of Rain 2 (EntityStates): the Enforcer states the mod reads.
namespace EntityStates.Enforcer;

public class FireRiotShotgunShielded : GenericBulletBaseState { public float bulletSpreadBloom; }
