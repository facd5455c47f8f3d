/*
 * Maps each size preset to its scale factor, doubling from Small 1 to Medium 2 to Large 4;
 * SizeSelector multiplies the target's initial size by this factor.
 */
using Godot;
using Syvelio.Foundation.Observability;

namespace Syvelio.DocumentViewer.SizeSelector;

public static class SizeSelectorSize
{
    private const float Small = 1f;
    private const float Medium = 2f;
    private const float Large = 4f;

    public static float GetSize(SizeSelectorEnum size)
    {
        switch (size)
        {
            case SizeSelectorEnum.Large:
                return Large;
            case SizeSelectorEnum.Medium:
                return Medium;
            case SizeSelectorEnum.Small:
                return Small;
            default:
                // Unmapped values are logged and give a zero factor.
                Log.Write("size not defined", LogLevel.Info, LogContext.None, true);
                return 0f;
        }
    }
}
