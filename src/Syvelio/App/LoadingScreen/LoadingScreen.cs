/*
 * Base node for a loading screen: it registers with the local player service on entering the tree
 * and unregisters on exit, and subclasses decide how fade alpha and the loading visual appear.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;

namespace Syvelio.App.LoadingScreen
{
	public abstract partial class LoadingScreen : Node
	{
		private ILocalPlayerService _localPlayerService;
		
		public override void _EnterTree()
		{
			_localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
			_localPlayerService.RegisterLoadingScreen(this);
		}

		public override void _Ready()
		{
			// Godot runs this after _EnterTree, so the screen starts fully transparent.
			SetAlphaFade(0);
		}

		public override void _ExitTree()
		{
			_localPlayerService.UnRegisterLoadingScreen(this);
		}

		public abstract void SetAlphaFade(float currentFadeAlpha);
		public abstract void ShowLoadingScreenVisual(bool show);
	}
}
