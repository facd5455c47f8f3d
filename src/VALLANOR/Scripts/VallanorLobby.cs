/*
 * Sets up the lobby scene. It registers itself with the local player service as both the
 * mouse-visibility request and the movement override, then wires two buttons to start Danish
 * singleplayer sessions. It also sets the player spawn point and announces that the lobby has
 * loaded. Leaving the tree clears both registrations.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Tooltips;
using Syvelio.Localization;
using Syvelio.Lobby;
using Syvelio.Player.Common;
using Syvelio.Player.PC;
using System.Diagnostics.CodeAnalysis;

namespace VALLANOR.Scripts
{
    public partial class VallanorLobby : Lobby, IMovementOverride
    {
        [Export] private Button _vallanorDetDigitaleHusButton;
        [Export] private Button _vallanorEltavleBygButton;
        [Export] private Node3D _vallanorSpawnPoint;

        /// <summary>
        /// Resolved when the node is constructed, so the service must already be registered with
        /// the locator before this scene is instantiated.
        /// </summary>
        private readonly ILocalPlayerService _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();

        public override void _Ready()
        {
            base._Ready();
            _localPlayerService.CurrentMouseModeVisibleRequest = this;
            _localPlayerService.CurrentMovementOverride = this;

            // Each exported reference is checked here before the handlers and the spawn point
            // below use it.
            AssertionExceptionCustom.AssertNotNull(this, _vallanorDetDigitaleHusButton);
            AssertionExceptionCustom.AssertNotNull(this, _vallanorEltavleBygButton);
            AssertionExceptionCustom.AssertNotNull(this, _vallanorSpawnPoint);

            AppServiceLocator.Get<ILocalizationService>().SetAppLanguage("da");

            _vallanorDetDigitaleHusButton.Pressed += () => { OnCreateSingleplayerSessionRequested("res://VALLANOR/Scenes/VallanorDetDigitaleHus.tscn", "da"); };
            _vallanorEltavleBygButton.Pressed += () => { OnCreateSingleplayerSessionRequested("res://VALLANOR/Scenes/VallanorEltavleByg.tscn", "da"); };
            AppServiceLocator.Get<ILocalPlayerInfoService>().SetSpawnPoint(_vallanorSpawnPoint);
            // Raised last, once the language, button handlers and spawn point are all in place.
            AppServiceLocator.Get<IAppEventService>().LobbyLoaded();
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            // Cleared so the service stops pointing at this node once it has left the tree.
            _localPlayerService.CurrentMouseModeVisibleRequest = null;
            _localPlayerService.CurrentMovementOverride = null;
        }

        public bool HandleEscape() => true;

        /// <summary>
        /// Left empty, so while this override is active the player's nodes are neither moved nor
        /// rotated.
        /// </summary>
        public void PerformMovement(Node3D nodeToMove, Node3D nodeToRotate, double delta, MovementInput input)
        {
        }

        public IActionTooltips OptionalActionTooltips { get; }

        public void OnMovementOverrideRemoved()
        {

        }

        public void OnMovementOverrideAdded()
        {

        }
    }
}
