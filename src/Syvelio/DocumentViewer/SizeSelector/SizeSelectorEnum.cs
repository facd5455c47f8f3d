/*
 * Document size choices with explicit values 0 to 2; Small is the default.
 */
namespace Syvelio.DocumentViewer.SizeSelector
{
    public enum SizeSelectorEnum
    {
        Small = 0,
        Medium = 1,
        Large = 2
    }
}
