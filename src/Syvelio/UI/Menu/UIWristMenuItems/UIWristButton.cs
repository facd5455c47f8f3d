/*
 * Base class for wrist-menu buttons that shows a hover panel while the pointer is over the button
 * and can switch between two icons and two translated label texts. Subclasses implement
 * ConnectButton to attach their own press behaviour using the wrist type and services they are
 * given.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Lobby;

namespace Syvelio.UI.Menu.UIWristMenuItems {
    public abstract partial class UIWristButton : Button {
        [Export] public float Fadetime = .1f;
        [Export] public float Fadevalue = .8f;
        [Export] public Texture2D NormalIcon;
        [Export] public Texture2D HoverIcon;
        [Export] public PanelContainer HoverLabel;
        [Export] public Label OptionalHoverLabelReferenceToSwapText;
        [Export] public string OptionalNormalIconText = "";
        [Export] public string OptionalHoverIconText = "";

        public abstract void ConnectButton(UIWristMenu.WristType wristType, DialogManager dialogManager, IAppEventService appEventService);

        #region Godot Functions

        public override void _Ready() {
            base._Ready();
            // HoverLabel has no null check in these handlers, so it must be assigned in the
            // inspector before the pointer first enters the button.
            MouseEntered += OnMouseEntered;
            MouseExited += OnMouseExited;
        }
        #endregion

        private void OnMouseEntered() {
            HoverLabel.Visible = true;
        }

        private void OnMouseExited() {
            HoverLabel.Visible = false;
        }

        /// <summary>
        /// Each branch sets one icon and runs the matching text key through Tr, so the label shows
        /// the translation for the current locale; the text swap is skipped when no label reference
        /// is set.
        /// </summary>
        public void SetIconsAndLabel(bool enable) {
            if (enable) {
                Icon = NormalIcon;
                if(OptionalHoverLabelReferenceToSwapText != null)
                    OptionalHoverLabelReferenceToSwapText.Text = Tr(OptionalHoverIconText);
            } else {
                Icon = HoverIcon;
                if (OptionalHoverLabelReferenceToSwapText != null)
                    OptionalHoverLabelReferenceToSwapText.Text = Tr(OptionalNormalIconText);
            }

        }
    }
}
