/*
 * A checkbox whose on state is changed only by the multiplayer authority. Presses go as an RPC to
 * peer 1, and IsOn is registered with a synchronizer in _Ready.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Synchronisation;

namespace Syvelio.UI
{
    [GlobalClass]
    public partial class SyncedToggle : CheckBox, ISynchronizable
    {
        private bool _isOn;
        public bool IsOn
        {
            get => _isOn;
            // The button's pressed state is set before the field and the event, so the check mark
            // matches IsOn when listeners run. The event fires even when the value is unchanged.
            private set
            {
                ButtonPressed = value;
                _isOn = value;
                OnValueChanged?.Invoke(value);
            }
        }

        public event Action<bool>? OnValueChanged;

        public override void _Ready()
        {
            base._Ready();
            SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
        }

        public override void _Pressed()
        {
            base._Pressed();
            RpcId(1, MethodName.Toggle);
        }

        [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
        public void Toggle()
        {
            // Any peer that is not the authority returns here without changing state, including a
            // client where CallLocal runs the method locally.
            if (!IsMultiplayerAuthority())
            {
                return;
            }

            IsOn = !IsOn;
        }

        public void SetToggle(bool enable)
        {
            IsOn = enable;
        }

        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield return new SynchronizableProperty(PropertyName.IsOn, false, this);
        }
    }
}
