using System;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Player.Common;
using Syvelio.Utilities;

namespace Syvelio.App.LoadingScreen
{
	public partial class AppLoadingScreen : Node3D
	{
		/// <summary>
		/// One quad is shown every hundredth of a second, so the sweep lasts about the quad count
		/// divided by 100 seconds.
		/// </summary>
		private const float SecondsBetweenPrewarmedMaterialQuadsShown = 1 / 100f;
		/// <summary>
		/// Extra wait after the last quad is shown, before all quads are hidden again.
		/// </summary>
		private const float MaterialPrewarmingExtraDelaySeconds = 0.5f;
		
		public FadeState State { get; private set; }

		[Export] private Node3D _materialPrewarmerScene;
		private ILocalPlayerService _localPlayerService;
		
		private float _currentFadeAlpha;
		private float CurrentFadeAlpha
		{
			get => _currentFadeAlpha;
			set
			{
				_currentFadeAlpha = value;
				// Only records the value when no loading screen is registered, so fading still
				// completes without one.
				_localPlayerService.LoadingScreen?.SetAlphaFade(_currentFadeAlpha);
			}
		}

		public enum FadeState
		{
			Clear,
			FadingToOpaque,
			ReadyToPrewarmOrFinish,
			Prewarming,
			DonePrewarming,
			FadingToClear,
		}
		
		private MeshInstance3D[] _prewarmingQuads;
		private CancellationTokenSource _prewarmingCancellation;
		private float _fadeSpeed;

		public override void _Ready()
		{
			try
			{
				AssertionExceptionCustom.AssertNotNull(this, _materialPrewarmerScene);
				_localPlayerService = Foundation.DependencyInversion.Services.AppServiceLocator.Get<ILocalPlayerService>();
				// Collected once here; the prewarm and cancel passes iterate this same array.
				_prewarmingQuads = HierarchyUtils.GetChildrenOfType<MeshInstance3D>(_materialPrewarmerScene);
				foreach (var prewarmingQuad in _prewarmingQuads)
				{
					prewarmingQuad.Hide();
				}

				State = FadeState.Clear;
				
				_materialPrewarmerScene.Hide();
			}
			catch (Exception ex)
			{
				Foundation.Observability.Log.Write(ex.ToString(), LogLevel.Error, LogContext.None, true);
			}
		}

		/// <summary>
		/// Alpha is not clamped here; the waiters in StartFade and FinishFade stop the fade and
		/// then set the exact end value.
		/// </summary>
		public override void _Process(double delta)
		{
			switch (State)
			{
				case FadeState.FadingToOpaque:
                    // With fadeSpeed 2, going from 0 to 1 takes about half a second.
                    CurrentFadeAlpha += (float)delta * _fadeSpeed;
					break;
				case FadeState.FadingToClear:
                    CurrentFadeAlpha -= (float)delta * _fadeSpeed;
					break;
			}
		}

		/// <summary>
		/// Fade in the loading screen as far as the indicated point. This may take a long time if the wanted fade level
		/// is high or the fade speed is low.
		/// </summary>
		/// <param name="targetAlpha">How opaque the fade will be when this function returns, between 0 and 1.</param>
		/// <param name="fadeSpeed">Rate of fading per second.</param>
		/// <param name="showLoadingScreenVisual">Should the loading screen be shown when the black fade is done</param>
		/// <exception cref="InvalidOperationException"></exception>
		public async Task StartFade(float targetAlpha, float fadeSpeed, bool showLoadingScreenVisual = true)
		{
			// Only one fade may run at a time; a second call while fading would leave two waiters
			// racing on the same alpha.
			if (State != FadeState.Clear)
			{
				throw new InvalidOperationException($"Tried to start fading to black, while in state {State}. Expected {FadeState.Clear}");
			}
			
			_fadeSpeed = fadeSpeed;
			
			State = FadeState.FadingToOpaque;
			CurrentFadeAlpha = 0;
			SetProcess(true);
			
			// Never completes if targetAlpha is above what the rising alpha reaches or fadeSpeed
			// is zero or negative.
			await this.WaitUntil(() => CurrentFadeAlpha >= targetAlpha);
			
			_localPlayerService.LoadingScreen?.ShowLoadingScreenVisual(showLoadingScreenVisual);
			
			State = FadeState.ReadyToPrewarmOrFinish;
			
			// Just in case, we consider the loading screen fully canceling if we reach the target fade level.
			CurrentFadeAlpha = targetAlpha;
		}
		
		/// <summary>
		/// Cancels prewarming or fading to be instantly fully opaque.
		/// </summary>
		public void SkipToBlackIfNeeded()
		{
			// Fading to clear and done prewarming are left unchanged.
			switch (State)
			{
				case FadeState.Prewarming:
					CancelPrewarming();
					State = FadeState.ReadyToPrewarmOrFinish;
					break;
				case FadeState.Clear:
					// FinishFade turns processing off when it reaches Clear, so it must be turned
					// on again here.
					SetProcess(true); // Previously disabled on fade complete.
					State = FadeState.ReadyToPrewarmOrFinish;
					CurrentFadeAlpha = 1;
					break;
				case FadeState.FadingToOpaque:
					State = FadeState.ReadyToPrewarmOrFinish;
					CurrentFadeAlpha = 1;
					break;
				case FadeState.ReadyToPrewarmOrFinish:
					break;
			}
		}

		/// <summary>
		/// Prewarm all materials which the player can see in the scene. This recreates the effect used in commercial
		/// games of having distractions in the way while parts of the game slowly loads in and is rendered for the
		/// first time. This function must be called after StartFade returns.
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public async Task PrewarmMaterials()
		{
			if (State != FadeState.ReadyToPrewarmOrFinish)
			{
				throw new InvalidOperationException(
					$"Tried to prewarm materials while in state {State}. Expected {FadeState.ReadyToPrewarmOrFinish}");
			}

			AssertionExceptionCustom.AssertNotNull(this, _materialPrewarmerScene);
			State = FadeState.Prewarming;
			
			_materialPrewarmerScene.Show();
			await PrewarmAllQuads();
			_materialPrewarmerScene.Hide();
			
			if (State == FadeState.Prewarming)
			{
				State = FadeState.DonePrewarming;
			}
		}

		private async Task PrewarmAllQuads()
		{
			// A fresh source per run; CancelPrewarming signals it and this loop checks it after
			// each wait.
			_prewarmingCancellation = new CancellationTokenSource();
			foreach (MeshInstance3D quad in _prewarmingQuads)
			{
				quad.Show();
				await this.WaitForSeconds(SecondsBetweenPrewarmedMaterialQuadsShown);
				// Cancellation is only seen after a wait ends, so one more quad may be shown
				// before stopping.
				if (_prewarmingCancellation.IsCancellationRequested)
				{
					// CancelPrewarming has already hidden the quads, so nothing is hidden on this
					// path.
					_prewarmingCancellation = null;
					return;
				}
			}

			await this.WaitForSeconds(MaterialPrewarmingExtraDelaySeconds);
			if (_prewarmingCancellation.IsCancellationRequested)
			{
				_prewarmingCancellation = null;
				return;
			}
			
			foreach (MeshInstance3D quad in _prewarmingQuads)
			{
				quad.Hide();
			}

			_prewarmingCancellation = null;
		}

		/// <summary>
		/// Finish the fading by showing the rest of the game again.
		/// </summary>
		/// <param name="startAlpha">What alpha to start the fade for transition smoothness</param>
		/// <exception cref="InvalidOperationException"></exception>
		public async Task FinishFade(float startAlpha, float fadeSpeed)
		{
			AssertionExceptionCustom.AssertNotNull(this, _materialPrewarmerScene);
			
			// Clear and the fading states are rejected; a finish may also interrupt a running
			// prewarm.
			if (State is not FadeState.DonePrewarming and not FadeState.Prewarming and not FadeState.ReadyToPrewarmOrFinish)
			{
				throw new InvalidOperationException(
					$"Tried to fade to clear while in state {State}. Expected either {FadeState.DonePrewarming}, {FadeState.Prewarming} or {FadeState.ReadyToPrewarmOrFinish}");
			}

			if (State == FadeState.Prewarming)
			{
				// Just in case the fade goes beyond expectations, we skip the prewarm to avoid ending up in a bad state.
				CancelPrewarming();
			}

			_fadeSpeed = fadeSpeed;
			
			State = FadeState.FadingToClear;
			CurrentFadeAlpha = startAlpha;
			
			// The visual is hidden at the start of the fade out so the view behind shows as the
			// black lifts.
			_localPlayerService.LoadingScreen?.ShowLoadingScreenVisual(false);
			
			// Never completes if fadeSpeed is zero or negative.
			await this.WaitUntil(() => CurrentFadeAlpha <= 0);

			State = FadeState.Clear;
			
			CurrentFadeAlpha = 0;
			// Stops _Process once clear; StartFade or SkipToBlackIfNeeded turns it back on.
			SetProcess(false);
		}
		
		private void CancelPrewarming()
		{
			// Only a running prewarm has a token and visible quads to undo.
			if (State != FadeState.Prewarming)
			{
				throw new InvalidOperationException($"Can not cancel prewarming in state {State}");
			}
			
			_prewarmingCancellation?.Cancel();
			
			foreach (MeshInstance3D quad in _prewarmingQuads)
			{
				quad.Hide();
			}
			// Hides the parent as well, since PrewarmMaterials does not reach its own Hide after a
			// cancel that throws elsewhere.
			_materialPrewarmerScene?.Hide();
		}
	}
}
