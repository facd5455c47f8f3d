/*
 * Drives the clipboard panel's two instructor actions: summoning every other peer in the current
 * cross-room session, and asking the instructor service to mute everyone. A summon press records
 * the other peers' ids, sends one request, disables the button and starts a child countdown timer.
 * Each SummonDoneToRequester reply removes a peer and counts it as accepted or declined, and the
 * button text shows the tallies and seconds left. A round ends when all peers have answered, when
 * a cancel for peer -1 arrives, or when the timer fires; each of these paths re-enables the button
 * and clears the peer list.
 */
using Godot;
using Syvelio.CrossRoom;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using System.Linq;

namespace Syvelio.UI.Clipboard.Instructor
{
    /// <summary>
    /// Manages the tab that contains all the ways an instructor player has for interacting with other players.
    /// </summary>
    public partial class ClipboardInstructorTab : Node
    {
        [Export] private Button _summonButton;
        [Export] private Button _muteAllButton;
        
        private ILocalPlayerInfoService _localPlayerInfoService;
        private IInstructorService _instructorService;
        private ICrossRoomFeaturesService _crossRoomFeaturesService;
        /// <summary>
        /// Peers still owing a reply in the current round; null or empty means no round is pending,
        /// which is what a new summon press checks.
        /// </summary>
        private System.Collections.Generic.IList<int> _summonedPeers;
        /// <summary>
        /// Tallies for the current round, zeroed by SetButtonStateAndResetData at both the start
        /// and the end of a round.
        /// </summary>
        int _numberOfSummonedPeers;
        int _numberOfDeclinedPeers;
        
        /// <summary>
        /// Non-null only while a round is running; _Process polls it every frame.
        /// </summary>
        private Timer _autoSummonTimer;
        /// <summary>
        /// Last whole-second value shown, so the text is rebuilt only when the rounded-up TimeLeft
        /// changes: for example, 9.4 and 9.1 both give 10 and cause no update, while 8.9 gives 9
        /// and does.
        /// </summary>
        private int _recordedTimeOnSummonTimer;

        public override void _Ready()
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);
            
            _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();
            _instructorService = AppServiceLocator.Get<IInstructorService>();
            _crossRoomFeaturesService = AppServiceLocator.Get<ICrossRoomFeaturesService>();
            
            _instructorService.SummonDoneToRequester += InstructorServiceOnSummonDone;
            // VisibilityChanged fires on both show and hide, so the handler returns early unless
            // the parent is now visible.
            GetParent<Control>().VisibilityChanged += ParentOnVisibilityChanged;

            ShowOrHideInstructorButtons();
        }

        public override void _EnterTree()
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);
            AssertionExceptionCustom.AssertNotNull(this, _muteAllButton);
            
            // Paired with the removals in _ExitTree, so re-entering the tree does not subscribe
            // the handlers twice.
            _summonButton.Pressed += SummonButtonOnPressed;
            _muteAllButton.Pressed += MuteAllButtonOnPressed;
        }

        public override void _ExitTree()
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);
            AssertionExceptionCustom.AssertNotNull(this, _muteAllButton);

            _summonButton.Pressed -= SummonButtonOnPressed;
            _instructorService.SummonDoneToRequester -= InstructorServiceOnSummonDone;
            _muteAllButton.Pressed -= MuteAllButtonOnPressed;
        }
        
        public override void _Process(double delta)
        {
            if (_autoSummonTimer == null)
            {
                return;
            }

            // Rounding up keeps the display at 1 until the timer actually expires, instead of
            // showing 0 early.
            int secondsLeft = Mathf.CeilToInt(_autoSummonTimer.TimeLeft);

            if (_recordedTimeOnSummonTimer == secondsLeft)
            {
                return;
            }
            
            _recordedTimeOnSummonTimer = secondsLeft;
            SetSummonAllText(isSummoning: true);
        }

        #region Callable and Listener methods

        private void ParentOnVisibilityChanged()
        {
            if (!GetParent<Control>().IsVisibleInTree())
            {
                return;
            }
            
            ShowOrHideInstructorButtons();
        }
        
        private void ShowOrHideInstructorButtons()
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);
            AssertionExceptionCustom.AssertNotNull(this, _muteAllButton);

            // Both instructors and administrators get the buttons; every other role has them
            // hidden.
            System.Boolean isDesignatedToRole = (_localPlayerInfoService.GetUserRole() is Cloud.Models.UserRole.Instructor or Cloud.Models.UserRole.Administrator);

            if (isDesignatedToRole)
            {
                _summonButton.Show();
                _muteAllButton.Show();
            }
            else
            {
                _summonButton.Hide();
                _muteAllButton.Hide();
            }
        }

        private void SummonButtonOnPressed()
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);
            
            // Ignores presses while replies from an earlier round are still pending.
            if (_summonedPeers != null && _summonedPeers.Count > 0)
            {
                return;
            }
            
            CrossRoom.ICrossRoomSession crossRoomSession = _crossRoomFeaturesService.GetCurrentSessionOrNull();

            if (crossRoomSession == null)
            {
                return;
            }
            
            // The local peer's own id is filtered out below, so the instructor never summons
            // themselves.
            int myPeerId = crossRoomSession.SceneMultiplayer.MultiplayerPeer.GetUniqueId();
            
            _summonedPeers = crossRoomSession.Players.Select(p => p.PeerId).Where(i => i != myPeerId).ToList();

            // When alone in the session, no request is sent and no timer starts.
            if (_summonedPeers.Count == 0)
            {
                return;
            }
            
            // A single request covers all peers; individual answers come back through
            // InstructorServiceOnSummonDone.
            _instructorService.RequestSummonAll(myPeerId);
            
            SetButtonStateAndResetData(isSummonButtonDisabled: true);

            // Autostart makes the timer begin counting once AddChild puts it in the tree.
            _autoSummonTimer = new Timer
            {
                WaitTime = _instructorService.AutoSummonTimerInSeconds(),
                Autostart = true,
            };

            // Expiry ends the round even if some peers never answered.
            _autoSummonTimer.Timeout += () =>
            {
                SetButtonStateAndResetData(isSummonButtonDisabled: false);
                SetSummonAllText(isSummoning: false);
                
                CleanupTimer(_autoSummonTimer);

                _summonedPeers = null;
            };
            
            AddChild(_autoSummonTimer);

            // Seeding with the full wait time stops _Process from rewriting the same text on the
            // first frame.
            _recordedTimeOnSummonTimer = _instructorService.AutoSummonTimerInSeconds();
            SetSummonAllText(isSummoning: true);
        }
        
        private void SetButtonStateAndResetData(bool isSummonButtonDisabled)
        {
            if (_summonButton != null)
            {
                _summonButton.Disabled = isSummonButtonDisabled;
            }

            _numberOfSummonedPeers = 0;
            _numberOfDeclinedPeers = 0;
        }

        private void InstructorServiceOnSummonDone(int summonedPlayer, bool isCancelled)
        {
            AssertionExceptionCustom.AssertNotNull(this, _summonButton);

            // A player id of -1 together with cancellation means the whole round was cancelled,
            // not a single peer.
            if (summonedPlayer == -1 && isCancelled) 
            {
                if (_autoSummonTimer != null)
                {
                    CleanupTimer(timerToCleanup: _autoSummonTimer);
                }
                
                SetButtonStateAndResetData(isSummonButtonDisabled: false);
                SetSummonAllText(isSummoning: false);
                _summonedPeers = null;
                
                return;
            }
            
            // Only peers from this round are counted; a repeated or unknown reply is ignored,
            // because each peer is removed after its first reply.
            if (_summonedPeers is {Count: > 0} && _summonedPeers.Contains(summonedPlayer))
            {
                _summonedPeers.Remove(summonedPlayer);

                if (isCancelled)
                {
                    _numberOfDeclinedPeers++;
                }
                else
                {
                    _numberOfSummonedPeers++;
                }
                
                SetSummonAllText(isSummoning: true);
            }

            // Ends the round early once the last peer answers; for example, with 3 peers, 2
            // acceptances and 1 decline empty the list.
            if (_summonedPeers is not {Count: > 0})
            {
                if (_autoSummonTimer != null)
                {
                    CleanupTimer(timerToCleanup: _autoSummonTimer);
                }

                SetButtonStateAndResetData(isSummonButtonDisabled: false);
                SetSummonAllText(isSummoning: false);
                _summonedPeers = null;
            }
        }

        private void MuteAllButtonOnPressed()
        {
            _instructorService.RequestMuteAll();
        }

        #endregion

        #region Utils
        
        private void CleanupTimer(Timer timerToCleanup)
        {
            // The field is cleared first so _Process and SetSummonAllText stop reading a timer
            // that is being freed.
            _autoSummonTimer = null;

            // RemoveChild detaches the timer at once, since QueueFree only frees it at the end of
            // the frame.
            RemoveChild(timerToCleanup);
            timerToCleanup.QueueFree();
        }

        private void SetSummonAllText(bool isSummoning)
        {
            if (_summonButton == null)
            {
                return;
            }
            
            // When a round has just ended, both the list and the timer are null, so a summoning
            // update falls through and leaves the text as it is.
            if (isSummoning && _summonedPeers != null && _autoSummonTimer != null)
            {
                 StringName awaitingText = TranslationServer.Translate("LABEL_AWAITING");
                 StringName acceptedText = TranslationServer.Translate("LABEL_ACCEPTED");
                 StringName declinedText = TranslationServer.Translate("LABEL_DECLINED");
                 StringName secondsLeftText = TranslationServer.Translate("LABEL_SECONDS_LEFT");

                // Seconds are read straight from the timer rather than _recordedTimeOnSummonTimer,
                // so reply-driven updates also show the current countdown.
                _summonButton.Text = $"{awaitingText}: {_summonedPeers.Count}\n{acceptedText}: {_numberOfSummonedPeers}\n{declinedText}: {_numberOfDeclinedPeers}\n{secondsLeftText}: {Mathf.CeilToInt(_autoSummonTimer.TimeLeft)}";

                return;
            }

            if (!isSummoning)
            {
                StringName summonText = TranslationServer.Translate("LABEL_SUMMON");
                _summonButton.Text = summonText;
            }
        }
        
        #endregion
    }
}
