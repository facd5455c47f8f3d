/*
 * Editor-side borderless window that shows an export step's text and a progress bar running from 0
 * to 100. _Ready builds the whole layout in code, so UpdateProgress only works after the window
 * has entered the tree, and its asserts check that order. Closing through Show(false) or the close
 * request frees the window instead of hiding it, so each export needs a fresh instance.
 */
using Godot;
using Syvelio.Foundation.Debug;
using System;

namespace Syvelio.Editor.Export.AgonesServer;

[Tool]
public partial class AgonesExportProgress : Window
{
    private Label _stateLabel;
    private ProgressBar _progressBar;

    public override void _Ready()
    {
        base._Ready();

        Title = "Agones Export Progress";
        Size = new Vector2I(400, 70);
        Borderless = true;

        PanelContainer panelContainer = new()
        {
        };
        panelContainer.SetAnchorsAndOffsetsPreset(Control.LayoutPreset.FullRect);

        VBoxContainer vBoxContainer = new()
        {
            SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
            SizeFlagsVertical = Control.SizeFlags.ExpandFill,
        };
        vBoxContainer.AddThemeConstantOverride("separation", 8);

        _stateLabel = new()
        {
            Text = "",
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        // A Godot Range clamps its value, so values outside 0 to 100 show as an empty or full bar.
        _progressBar = new()
        {
            SizeFlagsHorizontal = Control.SizeFlags.ExpandFill,
            MinValue = 0,
            MaxValue = 100,
            Value = 0,
        };

        vBoxContainer.AddChild(_stateLabel);
        vBoxContainer.AddChild(_progressBar);
        panelContainer.AddChild(vBoxContainer);
        AddChild(panelContainer);

        CloseRequested += () =>
        {
            Show(false);
        };
    }

    public void UpdateProgress(string state, double value)
    {
        AssertionExceptionCustom.AssertNotNull(this, _stateLabel);
        AssertionExceptionCustom.AssertNotNull(this, _progressBar);

        _stateLabel.Text = state;
        _progressBar.Value = value;
    }

    /// <summary>
    /// Hides Window.Show behind a different signature; true pops the window up centred, false frees
    /// it.
    /// </summary>
    public new void Show(bool show)
    {
        if (show)
        {
            PopupCentered();
            return;
        }
        QueueFree();
    }
}
