/*
 * Runs a welcome panel of pages shown one at a time, with previous, next and start-game buttons.
 * The pages are the Control children of _pagesParent collected in _Ready, and _currentIndex
 * selects the shown one. Every navigation step changes the index and then calls UpdatePage to
 * redraw the page and the button visibility.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Player.PC;
using Syvelio.UI.Clipboard.PC;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts
{
    [GlobalClass]
    public partial class WelcomePanel : AspectRatioContainer
    {
        [Export] private Button _previousButton;
        [Export] private Button _nextButton;
        [Export] private Control _buttonsParent;
        [Export] private Control _pagesParent;
        [Export] private Button _startGameButton;
        [Export] private AudioStreamPlayer _startGameSound;

        private Control[] _pages;

        private int _currentIndex;

        public override void _Ready()
        {
            base._Ready();
            this.AssertNotNull(_previousButton);
            this.AssertNotNull(_nextButton);
            this.AssertNotNull(_buttonsParent);
            this.AssertNotNull(_pagesParent);
            this.AssertNotNull(_startGameButton);
            this.AssertNotNull(_startGameSound);
            _pages = _pagesParent.GetChildrenOfType<Control>();
            this.AssertArrayNotNullOrEmpty(_pages);
            _previousButton.Pressed += GoToPreviousPage;
            _nextButton.Pressed += GoToNextPage;
            _startGameButton.Pressed += StartGame;
            UpdatePage();
        }

        private void StartGame()
        {
            // Advances one page before opening the in-game menu; called on the last page, this
            // wraps to the first.
            GoToNextPage();
            // Takes the first match found under the scene root, so at least one must exist for
            // indexing [0] to succeed.
            GetTree().Root.GetChildrenOfType<LocalPcPlayerInput>(true)[0].SetInGameMenuVisible(true);
            GetTree().Root.GetChildrenOfType<Clipboard2D>(true)[0].Controller.GotoIndex(0);
            _startGameSound.Play(0);
        }

        private void GoToPreviousPage()
        {
            // Wraps back to the last page, e.g. with 3 pages index 0 becomes 2, though the
            // previous button is hidden on the first page.
            _currentIndex -= 1;
            if (_currentIndex < 0)
            {
                _currentIndex = _pages.Length - 1;
            }
            UpdatePage();
        }

        private void GoToNextPage()
        {
            // Wraps to 0 past the last page.
            _currentIndex += 1;
            if (_currentIndex >= _pages.Length)
            {
                _currentIndex = 0;
            }
            UpdatePage();
        }

        private void UpdatePage()
        {
            foreach (var c in _pages)
            {
                c.Hide();
            }
            _pages[_currentIndex].Show();
            // Checked after the new page is shown, so it tracks whether the start button is
            // visible now; while it is, the navigation buttons' parent is hidden.
            _buttonsParent.SetVisible(!_startGameButton.IsVisibleInTree());
            // Next is hidden on the last page and previous on the first: with 3 pages, index 2
            // shows only previous.
            _nextButton.SetVisible(_currentIndex < _pages.Length - 1);
            _previousButton.SetVisible(_currentIndex > 0);
        }
    }
}
