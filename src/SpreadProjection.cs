using UnityEngine;

namespace RoR2CustomCrosshair
{
    /// <summary>
    /// Converts a symmetric spread cone (degrees around the camera forward axis) into a pixel
    /// radius on a perspective camera. A target at depth <c>d</c> along the axis is displaced
    /// <c>d * tan(angle)</c> from the center vanishing point, and the vertical frustum half-height
    /// at that depth is <c>d * tan(fovY/2)</c>, so the depth cancels out of the ratio.
    /// </summary>
    internal static class SpreadProjection
    {
        internal static float HalfAngleToPixels(float halfAngleDegrees, Camera camera)
        {
            float fovHalfRadians = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            // A non-positive FOV or spread yields 0 instead of a zero or negative tangent ratio.
            if (fovHalfRadians <= 0f || halfAngleDegrees <= 0f)
            {
                return 0f;
            }
            // Clamping to 89° keeps tan finite. For example, 5° on a 60° FOV at 1080 px gives
            // 0.0875 / 0.577 × 540 ≈ 81.8 px.
            return Mathf.Tan(Mathf.Min(halfAngleDegrees, 89f) * Mathf.Deg2Rad) / Mathf.Tan(fovHalfRadians)
                * (camera.pixelHeight * 0.5f);
        }
    }
}
