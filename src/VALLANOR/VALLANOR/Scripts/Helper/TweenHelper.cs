using Godot;

namespace VALLANOR.VALLANOR.Scripts.Helper;

public static class TweenHelper
{
    /// <summary>
    /// Flash the text color on the label
    /// </summary>
    public static void FlashLabel(this Label label, Color originalFontColor = default, float repeats = 1)
    {
        Color flashColor = Colors.Green;
        Color originalModulate = label.Modulate;
        // Get original font color of text
        if (originalFontColor == default) originalFontColor = label.GetThemeColor("font_color");
        
        // And set all of the text to white
        label.AddThemeColorOverride("font_color", Colors.White);
        
        Tween tween = label.CreateTween();
        // Each repeat takes 1.05 seconds (0.15 + 0.5 + 0.4).
        for (int i = 0; i < repeats; i++)
        {
            // Set text color
            tween.TweenProperty(label, "modulate", originalFontColor, 0.15f);

            // Tween text to flash color, back to original font color
            tween.TweenProperty(label, "modulate", flashColor, 0.5f);
            tween.TweenProperty(label, "modulate", originalFontColor, 0.4f);
        }
        
        // Set the text back to its original color
        tween.TweenCallback(Callable.From(() =>
        {
            label.Modulate = originalModulate;
            label.AddThemeColorOverride("font_color", originalFontColor);
        }));
    }
}
