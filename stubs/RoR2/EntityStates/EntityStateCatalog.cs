// Stand-in for Risk of Rain 2 (RoR2.EntityStateCatalog): creates states and applies their configured field values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EntityStates;

namespace RoR2;

/// <summary>
/// Creates entity states by type and applies the field values the host configured for that type, the way the
/// game applies its serialized state configurations.
/// </summary>
public static class EntityStateCatalog
{
    private static readonly Dictionary<Type, Dictionary<FieldInfo, object>> InstanceValues = new Dictionary<Type, Dictionary<FieldInfo, object>>();

    public static EntityState InstantiateState(Type stateType)
    {
        var state = (EntityState)Activator.CreateInstance(stateType);
        if (InstanceValues.TryGetValue(stateType, out Dictionary<FieldInfo, object> values))
        {
            foreach (KeyValuePair<FieldInfo, object> value in values)
                value.Key.SetValue(state, value.Value);
        }
        return state;
    }

    /// <summary>
    /// The stand-in's own: configures a public field of a state type from text (invariant culture, enums by name).
    /// A static field is set at once; an instance field is applied by InstantiateState.
    /// </summary>
    public static void Configure(Type stateType, string fieldName, string value)
    {
        FieldInfo field = stateType.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            ?? throw new ArgumentException($"{stateType.FullName} has no field '{fieldName}'.");
        object parsed = field.FieldType.IsEnum
            ? Enum.Parse(field.FieldType, value)
            : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
        if (field.IsStatic)
        {
            field.SetValue(null, parsed);
            return;
        }
        if (!InstanceValues.TryGetValue(stateType, out Dictionary<FieldInfo, object> values))
            InstanceValues[stateType] = values = new Dictionary<FieldInfo, object>();
        values[field] = parsed;
    }

    /// <summary>The stand-in's own: a state type by full name, or by short name when that is unique.</summary>
    public static Type FindStateType(string name)
    {
        Type[] types = typeof(EntityState).Assembly.GetTypes().Where(t => typeof(EntityState).IsAssignableFrom(t)).ToArray();
        Type[] byName = types.Where(t => t.FullName == name).ToArray();
        if (byName.Length == 0)
            byName = types.Where(t => t.Name == name).ToArray();
        if (byName.Length > 1)
            throw new ArgumentException($"'{name}' names several states: {string.Join(", ", byName.Select(t => t.FullName))}.");
        return byName.FirstOrDefault();
    }
}
