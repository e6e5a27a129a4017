// Stand-in for the MMHOOK hook library (On.RoR2.UI.HUD): hooks on HUD.Awake, run in the order they were added.
using System.Collections.Generic;

namespace On.RoR2.UI;

public static class HUD
{
    public delegate void orig_Awake(global::RoR2.UI.HUD self);

    public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

    private static readonly List<hook_Awake> AwakeHooks = new List<hook_Awake>();

    public static event hook_Awake Awake
    {
        add => AwakeHooks.Add(value);
        remove => AwakeHooks.Remove(value);
    }

    /// <summary>Runs every added hook, each handed the next one as orig, down to the HUD's own Awake.</summary>
    internal static void RunAwake(global::RoR2.UI.HUD self, orig_Awake original) => RunAwake(0, self, original);

    private static void RunAwake(int index, global::RoR2.UI.HUD self, orig_Awake original)
    {
        if (index >= AwakeHooks.Count)
            original(self);
        else
            AwakeHooks[index](next => RunAwake(index + 1, next, original), self);
    }
}
