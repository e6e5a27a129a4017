// Stand-in for Risk of Rain 2 (EntityStates): the REX states the mod reads.
namespace EntityStates
{
    public class FireFlower2 : EntityState { }
}

namespace EntityStates.Treebot
{
    public class TreebotFireFruitSeed : EntityState { }
}

namespace EntityStates.Treebot.Weapon
{
    public class FireSyringe : EntityState { public static int projectileCount; public static float totalYawSpread; }
    public class ChargeSonicBoom : EntityState { }
    public class FireSonicBoom : EntityState { }
}
