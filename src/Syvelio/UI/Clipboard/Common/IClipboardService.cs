/*
 * Declares a store of clipboard tab configs that are added one at a time and returned as a list.
 */
using System.Collections.Generic;

namespace Syvelio.UI.Clipboard.Common;

public interface IClipboardService
{
    void AddTabConfig(ClipboardTabConfig config);
    List<ClipboardTabConfig> GetTabConfigs();
}
