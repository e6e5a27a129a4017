// Stand-in for Risk of Rain 2 (EntityStates): the root state, the generic bullet/projectile bases and the serializable state type.
using System;

namespace EntityStates;

public class EntityState { public RoR2.EntityStateMachine outer; }

public class GenericBulletBaseState : EntityState { public float maxSpread, spreadYawScale = 1f, spreadPitchScale = 0.5f; public int bulletCount = 1; }

public class GenericProjectileBaseState : EntityState { public float maxSpread; }

public class AimThrowableBase : EntityState { }

public struct SerializableEntityStateType
{
    public SerializableEntityStateType(Type stateType)
    {
        this.stateType = stateType;
    }

    public Type stateType { get; }
}
