/*
 * Shows one procedure's title, progress bar, in-progress dot and check mark, with yellow
 * highlighting. The check mark is never set directly; it follows the progress bar and is rechecked
 * on ready and after each SetProgress.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts {
    [GlobalClass]
    public partial class ProcedureButton : Button {
        [Export] private Label _titleLabel;
        [Export] private ProgressBar _progressBar;
        [Export] private TextureRect _checkMark;
        [Export] private TextureRect _isInProgressDot;

        public override void _Ready() {
            base._Ready();
            
            AssertionExceptionCustom.AssertNotNull(this, _titleLabel);
            AssertionExceptionCustom.AssertNotNull(this, _progressBar);
            AssertionExceptionCustom.AssertNotNull(this, _checkMark);
            AssertionExceptionCustom.AssertNotNull(this, _isInProgressDot);
            
            // Syncs the check mark with whatever progress value the scene starts with.
            UpdateCheckmark();
        }

        public string GetTitle() {
            return _titleLabel.Text;
        }
        
        public void SetHighlight(bool highlighted) {
            Modulate = highlighted ? Colors.Yellow : Colors.White;
        }

        public void SetInProgress(bool isInProgress) {
            _isInProgressDot.SetVisible(isInProgress);
        }
        
        public void SetProgress(float progress) {
            _progressBar.Value = progress;
            UpdateCheckmark();
        }
        
        private void UpdateCheckmark() {
            // With MaxValue 100, a value of 100 shows the check mark and 99.5 hides it.
            _checkMark.SetVisible(_progressBar.Value >= _progressBar.MaxValue);
        }
    }
}
