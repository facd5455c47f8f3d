/*
 * Hosts the current map provider's TabContent as a child. On entering the tree it adopts the
 * content of an already registered provider, and MapProviderAdded lets it adopt the content of
 * later ones. On exit it detaches the content only if this control is its parent.
 */
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Clipboard.Map;

/// <summary>
/// Add this node to a clipboard tab container to automatically handle map tab switching and discovery.
/// </summary>
[GlobalClass]
public partial class MapTabContainer : Control
{
    private readonly IMapService _mapService = AppServiceLocator.Get<IMapService>();

    public override void _EnterTree()
    {
        if (_mapService.CurrentMapProvider is { } currentMapProvider)
        {
            var content = currentMapProvider.TabContent;

            // Content that already has a parent, such as one held by another container, is left
            // where it is.
            if (content.GetParent() == null)
            {
                AddChild(content);
            }
        }

        _mapService.MapProviderAdded += OnMapProviderAdded;
    }

    public override void _ExitTree()
    {
        if (_mapService.CurrentMapProvider is { } currentMapProvider)
        {
            var content = currentMapProvider.TabContent;

            if (content.GetParent() == this)
            {
                RemoveChild(content);
            }
        }

        _mapService.MapProviderAdded -= OnMapProviderAdded;
    }

    private void OnMapProviderAdded(MapProvider mapProvider)
    {
        if (mapProvider.TabContent.GetParent() == null)
        {
            AddChild(mapProvider.TabContent);
        }
    }
}
