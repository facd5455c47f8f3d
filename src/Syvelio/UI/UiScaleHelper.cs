/*
 * Scale helpers for controls. One sets a uniform scale from the window size against a reference
 * resolution. The other eases a control's scale toward 1 or 0 each frame and hides it once the
 * scale is nearly 0.
 */
using Godot;
using Syvelio.Lobby;

namespace Syvelio.UI
{
    public static class UiScaleHelper
    {
        private const float ScaleSmoothing = -25f;
        private const float ScaleEpsilon = 1e-6f;

        public static void ScaleControlToMatchReferenceScreenResolution(Control control, Vector2 referenceResolution)
        {
            var scale = CalculateScale(referenceResolution);
            control.Scale = new Vector2(scale, scale);
        }

        private static float CalculateScale(Vector2 referenceResolution)
        {
            var currentResolution = DisplayServer.WindowGetSize();
            // The smaller axis ratio keeps the layout inside the window. For example, a 1280x1080
            // window against a 1920x1080 reference gives min(0.667, 1) ≈ 0.667.
            return Mathf.Min(currentResolution.X / referenceResolution.X, currentResolution.Y / referenceResolution.Y);
        }

        public static void SmoothScaleAndSetVisible(this Control control, bool visible, float delta)
        {
            var targetScale = visible ? 1.0f : 0.0f;
            var currentScale = control.Scale.X;
            // The blend factor 1 - e^(-25·delta) scales with frame time. At delta 0.016 it is
            // about 0.33, so roughly a third of the remaining gap closes each frame.
            currentScale = Mathf.Lerp(currentScale, targetScale, 1.0f - Mathf.Exp(delta * ScaleSmoothing));

            // Below the epsilon the control is hidden and its stored scale keeps the last larger
            // value, so showing it again eases from there.
            if (currentScale < ScaleEpsilon)
            {
                control.Hide();
                return;
            }

            control.Scale = new Vector2(currentScale, currentScale);
            control.Show();
        }
    }
}
