/*
 * Collects tab configurations in the order they are added, and GetTabConfigs returns the live list
 * itself, not a copy.
 */
using System.Collections.Generic;

namespace Syvelio.UI.Clipboard.Common;

public class ClipboardService : IClipboardService
{
    private readonly List<ClipboardTabConfig> _tabList = [];
    
    public void AddTabConfig(ClipboardTabConfig config)
    {
        _tabList.Add(config);
    }
    
    public List<ClipboardTabConfig> GetTabConfigs()
    {
        return _tabList;
    }
}
