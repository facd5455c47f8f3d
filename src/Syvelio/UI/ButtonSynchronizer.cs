/*
 * Forwards presses of the parent button from a client peer to the server peer (id 1) by RPC, where
 * the press is replayed by re-emitting the button's Pressed signal; presses are hooked only when
 * the platform reports a local player.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI;

[GlobalClass]
public partial class ButtonSynchronizer : Node
{
  private BaseButton _button;
  private bool _suppressForward;
  private IPlatformInfo _platformInfo;

  public override void _Ready()
  {
    base._Ready();
    _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

    _button = GetParent<BaseButton>();
    AssertionExceptionCustom.AssertNotNull(this, _button);

    if (_platformInfo.HasLocalPlayer)
      _button.Pressed += OnButtonPressed;
  }

  private void OnButtonPressed()
  {
    if (_suppressForward || Multiplayer.IsServer())
      return;
    RpcId(1, MethodName.PressButton);
  }

  [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
  private void PressButton()
  {
    if (_button == null || _button.Disabled)
      return;
    ApplyPress();
  }

  private void ApplyPress()
  {
    // Raising the flag around the emit makes OnButtonPressed skip forwarding the replayed press.
    _suppressForward = true;
    _button.EmitSignal(BaseButton.SignalName.Pressed);
    _suppressForward = false;
  }
}
