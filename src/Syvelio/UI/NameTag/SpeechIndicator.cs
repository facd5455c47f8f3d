/*
 * Keeps a speaking flag that switches itself off once _speechOffDelay seconds pass without a new
 * true assignment; _Process advances the timer only while speaking.
 */
using Godot;

namespace Syvelio.UI.NameTag;

public partial class SpeechIndicator : Control
{
    [Export] private float _speechOffDelay;
    private float _innerTimer;

    public bool ShouldRedraw { get; protected set; }
    
    private bool _speaking;

    public override void _Process(double delta)
    {
        if (_speaking && _innerTimer < _speechOffDelay)
        {
            _innerTimer += (float) delta;
        }
        else if (_speaking && _innerTimer >= _speechOffDelay)
        {
            Speaking = false;
        }
    }

    public void SetSpeakingTo(bool speaking)
    {
        Speaking = speaking;
    }

    public bool Speaking
    {
        get => _speaking;
        set
        {
            if (value)
            {
                // Reset even when already speaking, so with a 0.5 s delay, signals every 0.3 s
                // never let it turn off.
                _innerTimer = 0;
                if (!_speaking)
                {
                    _speaking = true;
                }
            }
            else
            {
                _speaking = false;
            }
        }
    }
}
