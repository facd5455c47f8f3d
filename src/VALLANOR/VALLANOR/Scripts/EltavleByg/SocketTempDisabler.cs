/*
 * Watches the parent Socket each frame on the multiplayer authority and briefly locks it after it
 * is emptied. When the socket goes from holding an interactable to empty, it is disabled and a
 * one-second one-shot timer is started; the timer's timeout enables it again.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.InteractionAreas;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class SocketTempDisabler : Node
{
    private Socket _socket;
    private bool _hasSocketedInteractable;
    private Timer _timer;

    public override void _Ready()
    {
        base._Ready();

        _socket = GetParent<Socket>();
        AssertionExceptionCustom.AssertNotNull(this, _socket);
        
        // Non-authority peers turn off processing and never create the timer, so _Process, which
        // uses _timer, runs only on the authority.
        if (!IsMultiplayerAuthority())
        {
            SetProcess(false);
            return;
        }
        
        _timer = new Timer { WaitTime = 1.0, OneShot = true };
        _timer.Timeout += OnTimerTimeout;
        AddChild(_timer);
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        bool currentSocketedState = _socket.HasSocketedInteractable;

        // Only the falling edge acts: held last frame and empty now. A socket that stays empty
        // does not restart the timer.
        if (!currentSocketedState && _hasSocketedInteractable)
        {
            _socket.Enabled = false;
            _timer.Start();
        }

        _hasSocketedInteractable = currentSocketedState;
    }

    private void OnTimerTimeout()
    {
        _socket.Enabled = true;
    }
}
