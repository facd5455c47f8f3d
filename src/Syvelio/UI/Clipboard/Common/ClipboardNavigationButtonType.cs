/*
 * Lists four clipboard navigation moves, forward and back by section or by page.
 */
namespace Syvelio.UI.Clipboard.Common;

public enum ClipboardNavigationButtonType
{
    NextSection,
    PreviousSection,
    NextPage,
    PreviousPage
}
