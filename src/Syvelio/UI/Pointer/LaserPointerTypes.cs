/*
 * Names laser pointer sources with fixed values; PC is 0, so it is the enum's default.
 */
namespace Syvelio.UI.Pointer;

public enum LaserPointerTypes
{
    PC = 0,
    Left = 1,
    Right = 2
}
