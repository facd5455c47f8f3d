/*
 * On entering the tree it instantiates the exported tab scene as TabContent and registers with the
 * map service; on exit it unregisters and queues that content for freeing.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Clipboard.Map;

[GlobalClass]
public partial class MapProvider : Node
{
    [Export]
    private PackedScene _mapClipboardTabScene;

    public Node TabContent { get; private set; }

    private IMapService _mapService;

    public override void _EnterTree()
    {
        AssertionExceptionCustom.AssertNotNull(this, _mapClipboardTabScene);

        _mapService = AppServiceLocator.Get<IMapService>();
        // Instantiation must come before registration, because RegisterMapProvider scans
        // TabContent for MapAreaPlayerIndicators.
        TabContent = _mapClipboardTabScene.Instantiate();
        _mapService.RegisterMapProvider(this);
    }

    public override void _ExitTree()
    {
        _mapService.UnregisterMapProvider(this);
        TabContent.QueueFree();
    }
}
