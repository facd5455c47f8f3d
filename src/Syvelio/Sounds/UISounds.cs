/*
 * Checks the viewport's hovered control every frame, mapped through InteractiveControls.Nearest.
 * It asks ISoundEffectService for a hover sound when that target changes, and for a press sound on
 * left mouse presses while a target exists.
 */
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.UI;

namespace Syvelio.Sounds
{
    public partial class UISounds : Node
    {
        private ISoundEffectService _soundEffectService;
        
        private Viewport _viewport;
        private Control _lastHovered;
        
        public override void _Ready()
        {
            _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();
            _viewport = GetViewport();
        }

        public override void _Process(double delta)
        {
            Control c = _viewport.GuiGetHoveredControl();
            Control target = GetBestTargetControl(c);
            
            // Only a change of target plays a sound. Moving within one button stays silent, while
            // leaving to empty space (null) and coming back plays again. A disabled button still
            // becomes _lastHovered, silently.
            if (target != _lastHovered)
            {
                if (target != null)
                {
                    if (target is not (BaseButton { Disabled: true }))
                    {
                        _soundEffectService.PlayUIHover();
                    }
                }

                _lastHovered = target;
            }
        }

        public override void _Input(InputEvent e)
        {
            // Only the press of the left button counts; releases and other buttons are ignored.
            if (e is InputEventMouseButton mb
                && mb.Pressed
                && mb.ButtonIndex == MouseButton.Left)
            {
                if (GetBestTargetControl(_viewport.GuiGetHoveredControl())!=null) 
                    _soundEffectService.PlayUIPress();
            }
        }
        
        private static Control GetBestTargetControl(Control c)
        {
            return InteractiveControls.Nearest(c);
        }
    }
}
