// Stand-in for Risk of Rain 2 (EntityStates): the Huntress states the mod reads.
namespace EntityStates.Huntress
{
    public class ArrowRain : EntityState { }
}

namespace EntityStates.Huntress.HuntressWeapon
{
    public class FireSeekingArrow : EntityState { }
    public class ThrowGlaive : EntityState { }
    public class ThrowCycloneKickable : EntityState { }
}

namespace EntityStates.Huntress.Weapon
{
    public class FireArrowSnipe : EntityState { }
}
