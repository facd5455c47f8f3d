/*
 * Button that works in the editor and at runtime, keeps a fixed size, and uses the largest font
 * size between MinFontSize and MaxFontSize at which its translated text fits. Resizes,
 * layout-direction changes, translation changes and a per-frame check for new translated text all
 * queue AdjustFontSize with CallDeferred, so it runs at idle time.
 */
using Godot;

namespace Syvelio.UI.Theme.Custom.Button;

[GlobalClass, Tool]
public partial class AutoSizeButton : Godot.Button
{
    [Export] public Vector2 ButtonSize { get; set; } = new Vector2(200, 50);
    [Export] public int MinFontSize { get; set; } = 8;
    [Export] public int MaxFontSize { get; set; } = 16;
    private string _cachedText = "";

    public override void _Ready()
    {
        CustomMinimumSize = ButtonSize;
        Size = ButtonSize;

        Resized += OnResized;
        CallDeferred(MethodName.AdjustFontSize);
    }

    public override void _Process(double delta)
    {
        var currentText = GetTranslatedText();
        // The cached string means a refit is queued only when the translated text actually
        // changes, not every frame.
        if (currentText != _cachedText)
        {
            _cachedText = currentText;
            CallDeferred(MethodName.AdjustFontSize);
        }
    }

    public override void _Notification(int what)
    {
        base._Notification(what);

        if (what == NotificationResized || what == NotificationLayoutDirectionChanged)
            CallDeferred(MethodName.AdjustFontSize);

        if (what == NotificationTranslationChanged)
            CallDeferred(MethodName.AdjustFontSize);
    }

    private void OnResized()
    {
        CallDeferred(MethodName.AdjustFontSize);
    }

    private string GetTranslatedText()
    {
        var text = Text;
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        return Tr(text);
    }
    private void AdjustFontSize()
    {
        var currentText = GetTranslatedText();
        if (string.IsNullOrEmpty(currentText) || Size.X <= 0 || Size.Y <= 0)
            return;

        // Fit is measured against ButtonSize, not the current Size, which is forced back to
        // ButtonSize at the end.
        var maxWidth = ButtonSize.X;
        var maxHeight = ButtonSize.Y;

        var font = GetThemeDefaultFont();
        if (font == null)
            return;

        // Binary search for the largest size that fits: with defaults 8..16 it tries 12, then 14
        // if 12 fits or 9 if not. If nothing fits, bestSize stays at MinFontSize.
        int low = MinFontSize, high = MaxFontSize, bestSize = MinFontSize;
        while (low <= high)
        {
            int mid = (low + high) / 2;
            var textSize = font.GetStringSize(currentText, HorizontalAlignment.Left, -1, mid);
            if (textSize.X <= maxWidth && textSize.Y <= maxHeight)
            {
                bestSize = mid;
                low = mid + 1;
            }
            else
            {
                high = mid - 1;
            }
        }

        AddThemeFontSizeOverride("font_size", bestSize);
        if (Size != ButtonSize)
            Size = ButtonSize;
    }
}
