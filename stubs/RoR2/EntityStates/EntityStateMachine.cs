// Stand-in for Risk of Rain 2 (RoR2): the state machine a body runs its entity states on.
namespace RoR2;

public class EntityStateMachine : UnityEngine.MonoBehaviour
{
    private EntityStates.EntityState _state;

    public string customName;

    /// <summary>The current state; setting a state makes this machine its <c>outer</c>.</summary>
    public EntityStates.EntityState state
    {
        get => _state;
        set
        {
            _state = value;
            if (value != null)
            {
                value.outer = this;
            }
        }
    }

    /// <summary>The first state machine on <paramref name="gameObject"/> whose customName matches, or null.</summary>
    public static EntityStateMachine FindByCustomName(UnityEngine.GameObject gameObject, string customName)
    {
        if (gameObject == null)
        {
            return null;
        }

        foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
        {
            if (machine != null && string.Equals(machine.customName, customName, System.StringComparison.Ordinal))
            {
                return machine;
            }
        }

        return null;
    }
}
