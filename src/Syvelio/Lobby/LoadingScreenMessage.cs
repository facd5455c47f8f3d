/*
 * Shows a loading message on a Godot label while it is visible, and switches to server-waiting
 * text whenever the session service reports that it is still waiting for the server. _Process
 * polls the service every frame, starting the timer when waiting begins and stopping it when
 * waiting ends. Each timeout moves the text to the next entry in a fixed list of translated steps.
 */
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Session;

namespace Syvelio.Lobby
{
    public partial class LoadingScreenMessage : Label
    {
        private ISessionService _sessionService;
        [Export] private float _timeForProgress = 5f;
        private bool _isWaitingForServer;
        private Timer _timer;
        private int _waitingForServerTextIndex = 0;
        private StringName _waitingForServerText;
        private readonly string[] _waitingForServerTextKeys = new[]
        {
            "LOBBY_LOADING_AUTHENTICATING",
            "LOBBY_LOADING_SETUP_ENVIRONMENT",
            "LOBBY_LOADING_POPULATE_ENVIRONMENT",
            "LOBBY_LOADING_FINALIZING"
        };

        public override void _Ready()
        {
            _sessionService = AppServiceLocator.Get<ISessionService>();
            _waitingForServerTextIndex = 0;

            // Autostart is off because _Process starts the timer only once waiting begins.
            _timer = new Timer() { WaitTime = _timeForProgress, Autostart = false };
            _timer.Timeout += TimerOnTimeout;
            AddChild(_timer);
        }

        public override void _ExitTree()
        {
            AssertionExceptionCustom.AssertNotNull(this, _timer);
            _timer.Stop();
        }

        public override void _Process(double delta)
        {
            AssertionExceptionCustom.AssertNotNull(this, _timer);
            if (!Visible)
            {
                return;
            }

            StringName defaultText = TranslationServer.Translate("LOBBY_LOADING_SCENE");

            _isWaitingForServer = _sessionService.IsWaitingForServerToBeReady();
            // Each start resets the text to the generic server message, but the step index is
            // reset only in _Ready, so a later wait resumes at the next unused step.
            if (_isWaitingForServer && _timer.IsStopped())
            {
                _waitingForServerText = TranslationServer.Translate("LOBBY_LOADING_SERVER");
                _timer.Start();
            }
            else if (!_isWaitingForServer && !_timer.IsStopped())
            {
                _timer.Stop();
            }

            StringName currentText = _isWaitingForServer ? _waitingForServerText : defaultText;

            // Writing only on change avoids reassigning the label every frame.
            if ((StringName)Text != currentText)
            {
                Text = currentText;
            }
        }

        private void TimerOnTimeout()
        {
            StringName[] waitingForServerTextTranslated =
                _waitingForServerTextKeys.Select(k => TranslationServer.Translate(k)).ToArray();

            // With four keys, the first four timeouts show each step in turn, and later timeouts
            // leave the last step shown.
            if (_waitingForServerTextIndex < _waitingForServerTextKeys.Length)
            {
                _waitingForServerText = waitingForServerTextTranslated[_waitingForServerTextIndex];
                _waitingForServerTextIndex++;
            }
        }
    }
}
