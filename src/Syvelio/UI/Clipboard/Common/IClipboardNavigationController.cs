/*
 * Declares a controller that is told which buttons to show through a TabContentContainer.
 */
namespace Syvelio.UI.Clipboard.Common;

public interface IClipboardNavigationController
{
    void SetVisibleButtons(TabContentContainer visibleButtons);
}
