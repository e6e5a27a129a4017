// Stand-in for Risk of Rain 2 (EntityStates): the Drone Tech states the mod reads.
namespace EntityStates.DroneTech.Weapon
{
    public class Activate : EntityState { }
    public class ThrowDroneBall : EntityState { }
    public class ShieldFormation : EntityState { }
    public class FireShield : EntityState { }
    public class FireNanoPistol : EntityState { }
}

namespace EntityStates.DroneTech.Weapon.Paint
{
    public class BaseDroneHeadbuttPaintState : EntityState { }
    public class Paint : EntityState { }
}
