using System.Threading.Tasks;
using Syvelio.App.LoadingScreen;

namespace Syvelio.App;

public interface IAppLoadingScreen
{
    /// <summary>
    /// A speed of 0.5 takes 2 seconds, so the default of 2 takes half a second.
    /// </summary>
    public const float DefaultFadeSpeed = 2f;

    AppLoadingScreen.FadeState FadeState { get; }

    /// <param name="targetAlpha">equal to 1f means black at the end</param>
    /// <param name="fadeSpeed">0.5f means it will take 2 seconds to finish the fade. 1f is the fastest that lets us go from transparent to black instantly</param>
    Task FadeToBlack(float targetAlpha = 1f, float fadeSpeed = DefaultFadeSpeed);
    /// <summary>
    /// By default it starts from alpha 1, which is fully black.
    /// </summary>
    Task FinishFade(float startAlpha = 1f, float fadeSpeed = DefaultFadeSpeed);

    void SkipToBlackIfNeeded();
}
