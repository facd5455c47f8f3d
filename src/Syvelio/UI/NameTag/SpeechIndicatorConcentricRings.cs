using System;
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace Syvelio.UI.NameTag;

public partial class SpeechIndicatorConcentricRings : SpeechIndicator
{
    [Export] private Array<CanvasItem> _rings;
    [Export] private Color _speakingColor;

    [Export] private float _pulseFrequency;
    [Export] private float _pulsePhaseShiftPerRing;

    // These values smooth out the voice amplitude change over `_smoothing` seconds.
    [Export] private float _smoothing;
    private float _smoothedVoiceAmplitude;
    private float _smoothedVoiceAmplitudeDelta;

    private const float MinDrawAlpha = 0.025f;

    private const float PulseAmount = 0.2f;
    
    // Number of frames to allow the indicator to "redraw" to ensure that ShouldRedraw is properly
    // flagged as true for the number of frames that allows the renderer to complete an
    // animation without cutting off the last frames.
    private int _shouldRedrawForFrames;
    
    public override void _Ready()
    {
        base._Ready();
        
        AssertionExceptionCustom.AssertNotNull(this, _rings);
    }

    public override void _Process(double deltaTime)
    {
        base._Process(deltaTime);

        UpdateSmoothedAmplitude((float) deltaTime);
        UpdateRingColorsAndAlphas();

        if (_shouldRedrawForFrames > 0)
        {
            ShouldRedraw = true;
            _shouldRedrawForFrames--;
        }
        else
        {
            ShouldRedraw = false;
        }
    }

    private void UpdateSmoothedAmplitude(float deltaTime)
    {
        // The target is 1 while speaking and 0 otherwise, so the rings fade in and out over about
        // _smoothing seconds.
        _smoothedVoiceAmplitude = Syvelio.Utilities.Math.SmoothDampFloat(
            _smoothedVoiceAmplitude,
            Speaking ? 1 : 0,
            ref _smoothedVoiceAmplitudeDelta,
            _smoothing,
            float.MaxValue,
            deltaTime);
    }

    private void UpdateRingColorsAndAlphas()
    {
        for (var i = 0; i < _rings.Count; i++)
        {
            var color = _speakingColor;

            // Outer rings fade faster: ring 0 gets full radius factor, ring 1 half, ring 2 a
            // quarter, and higher-index rings also need a louder smoothed amplitude.
            var alphaValue = GetRingRadiusFactor(i) * GetPulseEffectFactor(i) * GetVoiceAmplitudeFactor(i);

            // A redraw window is added here that extends the lifetime of the draw effect
            // by a few frames, so the last frames of the effect are not cut off.
            if (alphaValue > MinDrawAlpha)
            {
                // Any visible ring keeps the redraw flag up for two more frames after it fades
                // below the threshold.
                _shouldRedrawForFrames = 2;
            }
            else
            {
                // Alphas at or below MinDrawAlpha snap to zero so a ring that has almost faded
                // stops requesting redraws.
                alphaValue = 0;
            }

            color.A = alphaValue;
            _rings[i].Modulate = color;
        }
    }

    private static float GetRingRadiusFactor(int ringIndex)
    {
        return Mathf.Pow(0.5f, ringIndex);
    }

    private float GetPulseEffectFactor(int ringIndex)
    {
        // The pulse swings between 0.6 and 1.0 around 0.8, with each ring offset in phase by
        // _pulsePhaseShiftPerRing.
        return 0.8f + PulseAmount *
            Mathf.Sin(Time.GetTicksMsec() * 0.001f * _pulseFrequency + _pulsePhaseShiftPerRing * ringIndex);
    }

    private float GetVoiceAmplitudeFactor(int ringIndex)
    {
        // The smoothed amplitude stays between 0 and 1, so a higher power dims the ring more; at
        // amplitude 0.5, ring 0 gives about 0.57 and ring 1 about 0.29.
        return Mathf.Pow(_smoothedVoiceAmplitude, ringIndex + 0.8f);
    }
}
