/*
 * Flips a synchronized on/off state once each time an interactor starts using the exported
 * interactable, with that check running only on the server. The state can also be set directly,
 * and subclasses can override both the state property and the synchronized property list.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

public partial class Toggle : Node, ISynchronizable
{
    protected bool IsOn;

    [Export]
    public virtual bool IsOnState
    {
        get => IsOn;
        set => IsOn = value;
    }

    private bool _interactorRecorded = false;

    [Export]
    private Interactable _interactable;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _interactable);

        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }

    public override void _Process(double delta)
    {
        if (!Multiplayer.IsServer())
        {
            return;
        }

        // _interactorRecorded marks an interaction already counted; it clears only when the
        // interactor leaves, so a held interaction toggles once rather than every frame.
        if (_interactable.Interactor == null && _interactorRecorded)
        {
            _interactorRecorded = false;
            return;
        }

        // While disabled, a new interactor is not counted, so it toggles once enabled if still
        // present.
        if (!_interactable.Enabled)
        {
            return;
        }

        if (_interactable.Interactor != null && !_interactorRecorded)
        {
            ToggleState();
            _interactorRecorded = true;
        }
    }

    private void ToggleState()
    {
        IsOnState = !IsOn;
    }

    public virtual IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield return new SynchronizableProperty(nameof(IsOnState), false, this);
    }

    public void SetIsOnState(bool isOn)
    {
        IsOnState = isOn;
    }
}
