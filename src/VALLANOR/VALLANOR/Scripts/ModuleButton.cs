/*
 * Expands and collapses a group of procedure buttons under a toggle-style button, swapping a
 * collapsed and an expanded label and animating the container's spacing. A press passes the
 * button's pressed state to SetState. SetState notifies OnModuleButtonStateUpdated listeners
 * first, then updates the button and labels and runs a tween sequence over the procedure buttons.
 * TrySetHighlight tints the button only for procedure buttons in its exported list.
 */
using Godot;
using System;
using System.Linq;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts {
    [GlobalClass]
    public partial class ModuleButton : Button {
        [Export] private Button[] _procedureButtons;
        [Export] private Label _collapsedLabel;
        [Export] private Label _expandedLabel;
        [Export] private BoxContainer _procedureContainer;

        private Tween _tween;

        public Action<bool> OnModuleButtonStateUpdated;

        public override void _Ready() {
            base._Ready();
            
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedureButtons);
            AssertionExceptionCustom.AssertNotNull(this, _collapsedLabel);
            AssertionExceptionCustom.AssertNotNull(this, _expandedLabel);
            AssertionExceptionCustom.AssertNotNull(this, _procedureContainer);
            
            Pressed += OnPressed;
        }

        private void OnPressed() {
            SetState(IsPressed());
        }

        /// <summary>
        /// A button not in the list leaves the current tint untouched, so it is neither set nor
        /// cleared.
        /// </summary>
        public void TrySetHighlight(bool highlighted, ProcedureButton procedureButton) {
            if(_procedureButtons.Contains(procedureButton)) {
                SetHighlight(highlighted);
            }
        }
        
        public void SetHighlight(bool highlighted) {
            Modulate = highlighted ? Colors.Yellow : Colors.White;
        }

        public void SetState(bool state) {
            OnModuleButtonStateUpdated?.Invoke(state);
            
            SetPressedNoSignal(state);
            _collapsedLabel.SetVisible(!state);
            _expandedLabel.SetVisible(state);
            
            // Expanding animates separation from -70 to 0 and collapsing from 0 to -70, so the
            // procedure buttons slide apart or back together.
            var previousSeparation = state ? -70 : 0;
            var endSeparation = state ? 0 : -70;
            
            
            // A press during a running animation kills it, so two sequences don't fight over
            // spacing, visibility and disabled state.
            if (_tween != null && _tween.IsValid()) {
                _tween.Stop();
                _tween.Kill();
            }
            
            _tween = CreateTween();
            // Steps run in order: the buttons are disabled and shown for the 0.3-second slide,
            // then given their final visibility and enabled state. After collapsing they end
            // hidden and disabled.
            _tween.TweenMethod(Callable.From<bool>(enabled => SetButtonsEnabled(enabled)), false, false, 0f);
            _tween.TweenMethod(Callable.From<bool>(visible => SetProceduresVisible(visible)),  true,  true, 0);
            _tween.TweenMethod(Callable.From<int>(separation => _procedureContainer.AddThemeConstantOverride("separation", separation)), previousSeparation, endSeparation, 0.3f);
            _tween.TweenMethod(Callable.From<bool>(visible => SetProceduresVisible(visible)), state, state, 0);
            _tween.TweenMethod(Callable.From<bool>(enabled => SetButtonsEnabled(enabled)), state, state, 0);
        }

        private void SetProceduresVisible(bool visible) {
            foreach (var proceduresButton in _procedureButtons) {
                proceduresButton.SetVisible(visible);
            }
        }

        private void SetButtonsEnabled(bool enabled) {
            foreach (var procedureButton in _procedureButtons) {
                procedureButton.SetDisabled(!enabled);
            }
        }
    }
}
