/*
 * Authoring action that, when performed, copies two editor-set flags, attached and disconnected,
 * onto a referenced EvAdapterCable.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions
{
    [GlobalClass]
    public partial class SetEvAdapterCableStateAction : SyvelioAction
    {
        /// <summary>
        /// This reference is required: _Ready asserts it is set, since Perform dereferences it
        /// without a check.
        /// </summary>
        [Export]
        private EvAdapterCable _evAdapterCable;
        [Export] private bool _isAttached;
        [Export] private bool _hasDisconnected;

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _evAdapterCable);
        }
        
        public override void Perform()
        {
            // Both flags are written on every call, so a false left in the inspector clears a flag
            // that was set earlier.
            _evAdapterCable.IsAttached = _isAttached;
            _evAdapterCable.HasDisconnected = _hasDisconnected;
        }
    }
}
