/*
 * Keeps a set of installation map parts in sync with map progress, and relays map part button
 * presses and hover highlighting. Three static delegates link instances: any pressed button raises
 * OnMapPartButtonPressed with its index, any caller can push progress to every live instance
 * through RequestUpdateMap, and _Ready raises RequestMapUpdateDistribution to ask for that push.
 * _mapPartButtons and _mapPartLines pair up by index.
 */
using System;
using VALLANOR.VALLANOR.Scripts.Helper;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;
using Godot;
using Syvelio.UI;

using Syvelio.UI.Clipboard.Common;

namespace VALLANOR.VALLANOR.Tools.MSBox;

/// <summary>
/// Controls the inner installation map and distributes the map part button pressed event
/// to all installation maps
/// </summary>
[GlobalClass]
public partial class InstallationMapTabContentContainer : TabContentContainer
{
    public static Action<InstallationMapManager> RequestUpdateMap;
    public static Action RequestMapUpdateDistribution;
    public static Action<int> OnMapPartButtonPressed;
    [Export] private Button[] _mapPartButtons;
    [Export] private Line2D[] _mapPartLines;
    private Viewport _viewport;
    private Control _lastHovered;
    private InstallationMapPart[] _installationMapParts;

    /// <inheritdoc />
    public override void _EnterTree()
    {
        base._EnterTree();
        _installationMapParts = HierarchyUtils.GetChildrenOfType<InstallationMapPart>(this, true);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _installationMapParts);

        // Subscribing in _EnterTree means instances already in the tree can receive the update
        // requested later in _Ready.
        RequestUpdateMap += UpdateMap;
        _viewport = GetViewport();
        for (int i = 0; i < _mapPartButtons.Length; i++)
        {
            // A copy per iteration is needed: the lambda would otherwise capture the shared loop
            // variable and see its final value, _mapPartButtons.Length.
            int index = i; 
            _mapPartButtons[i].Pressed += () => OnMapPartButtonPress(index);
        }
    }

    private void OnMapPartButtonPress(int index)
    {
        OnMapPartButtonPressed?.Invoke(index);
    }
    
    /// <inheritdoc />
    public override void _Ready()
    {
        base._Ready();
        RequestMapUpdateDistribution?.Invoke();
    }
    
    /// <inheritdoc />
    public override void _ExitTree()
    {
        base._ExitTree();
        // Without this, the static delegate would keep calling UpdateMap on a node that has left
        // the tree.
        RequestUpdateMap -= UpdateMap;
    }

    /// <inheritdoc />
    public override void _Process(double delta)
    {
        Control currentHovered = _viewport.GuiGetHoveredControl().Nearest();
        // Colours change only when the hover target changes, not every frame.
        if (currentHovered == _lastHovered)
            return;

        if (_lastHovered != null && TryGetMatchingLine(_lastHovered, out Line2D line2d))
        {
            line2d.Modulate = Colors.White;
        }
      
        if (currentHovered != null && TryGetMatchingLine(currentHovered, out Line2D matchingLine))
        {
            matchingLine.Modulate = Colors.Black;
        }
        
        _lastHovered = currentHovered;
    }

    private bool TryGetMatchingLine(Control hovered, out Line2D line2d)
    {
        for (int i = 0; i < _mapPartButtons.Length; i++)
        {
            if (_mapPartButtons[i] == hovered)
           {
               // Requires _mapPartLines to have at least as many entries as _mapPartButtons.
               line2d = _mapPartLines[i];
               return true;
           }
        }
        line2d = null;
        return false;
    }

    private void UpdateMap(InstallationMapManager installationMapManager)
    {
        Godot.Collections.Array<Outlet> progress = installationMapManager.InstallationMapProgress;
        foreach (InstallationMapPart installationMapPart in _installationMapParts)
        {
            // A part is shown only if its MapPartType is in the progress list.
            installationMapPart.SetVisible(progress.Contains(installationMapPart.MapPartType));
        }
    }
}
