/*
 * Shows a UINameTag in 3D by rendering it into a SubViewport that redraws only on request: each
 * RedrawRequested sets the viewport to render a single frame. The name and speaker setters are
 * forwarded to the inner tag.
 */
using Godot;
using Syvelio.Foundation.Debug;
using TordaTix;

namespace Syvelio.UI.NameTag;

public partial class UINameTag3D : Node3D
{
    [Export] private UINameTag _nameTag = null!;
    [Export] private SubViewport _subViewport = null!;

    public override void _EnterTree()
    {
        AssertionExceptionCustom.AssertNotNull(this, _nameTag);
        AssertionExceptionCustom.AssertNotNull(this, _subViewport);
        // Subscribed in _EnterTree and removed in _ExitTree, so re-adding the node to the tree
        // does not attach the handler twice.
        _nameTag.RedrawRequested += NameTagOnRedrawRequested;
    }

    public override void _ExitTree()
    {
         _nameTag.RedrawRequested -= NameTagOnRedrawRequested;
    }
    
    public void SetNameOnNameTag(string name)
    {
        _nameTag.SetNameOnNameTag(name);
    }
    
    public void SetRemotePlayerSpeaker(RemotePlayerSpeaker speaker)
    {
        _nameTag.SetRemotePlayerSpeaker(speaker);
    }

    private void NameTagOnRedrawRequested()
    {
        _subViewport.RenderTargetUpdateMode = SubViewport.UpdateMode.Once;
    }
}
