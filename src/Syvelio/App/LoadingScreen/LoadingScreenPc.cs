/*
 * Draws the loading screen with UI nodes: the fade level becomes the alpha of a color rectangle,
 * and a separate control holding the loading visuals is shown or hidden.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;

namespace Syvelio.App.LoadingScreen
{
	public partial class LoadingScreenPc : LoadingScreen
	{
		[Export] private ColorRect _fadeToBlackRect;
		[Export] private Control _loadingScreenVisuals;
		
		public override void _Ready()
		{
			AssertionExceptionCustom.AssertNotNull(this, _fadeToBlackRect);
			AssertionExceptionCustom.AssertNotNull(this, _loadingScreenVisuals);
			
			// This comes after the asserts because the base call sets alpha to 0 through the
			// rectangle.
			base._Ready();
			
			_loadingScreenVisuals.Visible = false;
		}

		public override void ShowLoadingScreenVisual(bool show)
		{
			_loadingScreenVisuals.Visible = show;
		}

		public override void SetAlphaFade(float currentFadeAlpha)
		{
			// Only the alpha changes; the rectangle keeps the RGB set in the scene.
			_fadeToBlackRect.Color = _fadeToBlackRect.Color with { A = currentFadeAlpha };
		}
	}
}
