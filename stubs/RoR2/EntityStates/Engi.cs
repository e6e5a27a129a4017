// Stand-in for Risk of Rain 2 (EntityStates): the Engineer states the mod reads.
namespace EntityStates.Engi.EngiWeapon
{
    public class ChargeGrenades : EntityState { }
    public class FireGrenades : EntityState { }
    public class EnterEngiLaserCutter : EntityState { }
    public class EngiLaserCutter : EntityState { }
    public class FireMines : EntityState { }
}

namespace EntityStates.Engi.EngiMissilePainter
{
    public class Paint : EntityState { }
    public class Fire : EntityState { }
}
