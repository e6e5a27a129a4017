/*
 * Plugin entry point. Awake binds the config and options, creates an inactive holder for templates
 * that persists across scenes, and hooks HUD.Awake so each new HUD gets a crosshair driver.
 * OnDestroy undoes these steps in reverse order.
 */
using BepInEx;
using BepInEx.Logging;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2CustomCrosshair;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.example.ror2customcrosshair";
    public const string PluginName = "RoR2 Custom Crosshair";
    public const string PluginVersion = "0.2.0";

    internal static ManualLogSource Log { get; private set; }

    private GameObject _prefabHolder;

    private void Awake()
    {
        // Set first, so code run after it can log through Plugin.Log.
        Log = Logger;
        CrosshairConfig.Bind(Config);
        CrosshairConfig.RegisterRiskOfOptions();

        _prefabHolder = new GameObject("RoR2CustomCrosshair_Templates");
        // Being inactive keeps the template children from updating or drawing, while
        // DontDestroyOnLoad keeps them across scene loads.
        _prefabHolder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(_prefabHolder);
        CrosshairDisplayPolicy.Initialize(_prefabHolder.transform);

        On.RoR2.UI.HUD.Awake += HUD_Awake;

        Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
    }

    private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
    {
        // The original runs first so the HUD is set up before the driver attaches.
        orig(self);
        HudCrosshairDriver.Attach(self);
    }

    private void OnDestroy()
    {
        On.RoR2.UI.HUD.Awake -= HUD_Awake;
        foreach (HudCrosshairDriver driver in UnityEngine.Object.FindObjectsOfType<HudCrosshairDriver>())
            UnityEngine.Object.Destroy(driver);

        CrosshairDisplayPolicy.Shutdown();

        if (_prefabHolder != null)
            UnityEngine.Object.Destroy(_prefabHolder);
    }
}
