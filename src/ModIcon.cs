/*
 * Loads the embedded PNG into a sprite once and caches it. Failures are logged and return null
 * without being cached, so a later call tries again.
 */
using System;
using System.IO;
using BepInEx.Logging;
using UnityEngine;

namespace RoR2CustomCrosshair;

/// <summary>
/// The mod icon drawn by RiskOfOptions, loaded from an image embedded in the assembly.
/// </summary>
internal static class ModIcon
{
    private const string ResourceName = "RoR2CustomCrosshair.icon.png";

    private static Sprite _sprite;

    /// <summary>Null when the icon is unavailable, so RiskOfOptions keeps its default one.</summary>
    internal static Sprite Load()
    {
        if (_sprite != null)
            return _sprite;

        try
        {
            byte[] png = ReadResource();
            if (png == null)
            {
                Plugin.Log.LogWarning($"Embedded resource '{ResourceName}' not found; RiskOfOptions will show its default icon.");
                return null;
            }

            // The 2 by 2 size is a placeholder that LoadImage replaces with the image's real size,
            // and the true flag requests mipmaps for trilinear filtering.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true)
            {
                name = "RoR2CustomCrosshairIcon",
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            // The third argument marks the texture non-readable after upload. On a decode failure
            // the unused texture is destroyed.
            if (!ImageConversion.LoadImage(texture, png, true))
            {
                UnityEngine.Object.Destroy(texture);
                Plugin.Log.LogWarning("Could not decode the embedded icon; RiskOfOptions will show its default icon.");
                return null;
            }

            Sprite sprite = Sprite.Create(texture,
                new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = texture.name;
            // Both objects are flagged so that unloading unused assets does not free the cached
            // sprite.
            texture.hideFlags = HideFlags.DontUnloadUnusedAsset;
            sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
            _sprite = sprite;
            return _sprite;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Could not load the mod icon; RiskOfOptions will show its default icon. {e}");
            return null;
        }
    }

    /// <summary>
    /// Returns null when no resource with that manifest name exists; the name must match the
    /// resource embedded in the assembly.
    /// </summary>
    private static byte[] ReadResource()
    {
        using Stream stream = typeof(ModIcon).Assembly.GetManifestResourceStream(ResourceName);
        if (stream == null)
            return null;

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}
