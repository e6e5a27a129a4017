// Stand-in for Risk of Rain 2 (EntityStates): the Acolyte states the mod reads.
namespace EntityStates.Acolyte
{
    public class BolaWhip : EntityState { }
}

namespace EntityStates.Acolyte.Weapon
{
    public class AimSacrifice : EntityState { }
}
