/*
 * Abstract Godot node that connects exported navigation buttons to clipboard movement and keeps
 * their visibility in step with the content. _Ready subscribes every button's Pressed event to
 * OnNavigationButtonPressed, which subclasses implement along with the ClipboardController they
 * drive. PerformButtonAction maps a button type to a controller move. The SetVisibleButtons
 * overloads pick a section, either the current one or the one a pending section move would reach.
 * They then show section buttons only when there is more than one section, and page buttons only
 * when that section has more than one page.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Common;

public abstract partial class ClipboardNavigationController : Node, IClipboardNavigationController
{
    [Export] public Array<ClipboardNavigationButton> NavigationButtons;

    public abstract void Initialize();

    protected abstract ClipboardController ClipboardController { get; }
    
    public override void _Ready()
    {
        // NavigationButtons must be assigned in the editor, because the loop below reads it
        // directly.
        AssertionExceptionCustom.AssertNotNull(this, NavigationButtons);
        
        foreach (var button in NavigationButtons)
        {
            // The handler receives the pressed button's type, so one method serves every button.
            button.Pressed += OnNavigationButtonPressed;
        }
    }

    protected abstract void OnNavigationButtonPressed(ClipboardNavigationButtonType clipboardNavigationButtonType);

    protected static void PerformButtonAction(ClipboardController clipboardController,
        ClipboardNavigationButtonType clipboardNavigationButtonType)
    {
        // Any button type not listed here causes no move.
        switch (clipboardNavigationButtonType)
        {
            case ClipboardNavigationButtonType.NextSection:
                clipboardController.GoToNextSection();
                break;
            case ClipboardNavigationButtonType.PreviousSection:
                clipboardController.GoToPreviousSection();
                break;
            case ClipboardNavigationButtonType.NextPage:
                clipboardController.GoToNextPage();
                break;
            case ClipboardNavigationButtonType.PreviousPage:
                clipboardController.GoToPreviousPage();
                break;
        }
    }
    
    /// <summary>
    /// Predicts which section will be shown after a move of the given type. Section moves use the
    /// neighbouring section and fall back to the current one at either end: with sections 0 to 2
    /// and index 2, NextSection finds no index 3 and returns section 2. Page moves and a null type
    /// keep the current section.
    /// </summary>
    private static ClipboardSection2D? GetTargetSection(TabContentContainer tabContentContainer,
        ClipboardNavigationButtonType? targetSection)
    {
        ClipboardSection2D? section = null;
        
        if (targetSection.HasValue)
        {
            switch (targetSection.Value)
            {
                case ClipboardNavigationButtonType.NextSection:
                    // The result is discarded because the || only chains the fallback, so the
                    // current-item lookup runs only when the neighbour lookup fails.
                    _ = tabContentContainer.Sections.TryGetNextItem(out section) ||
                        tabContentContainer.Sections.TryGetCurrentItem(out section);
                    break;
                case ClipboardNavigationButtonType.PreviousSection:
                    _ = tabContentContainer.Sections.TryGetPreviousItem(out section) ||
                        tabContentContainer.Sections.TryGetCurrentItem(out section);
                    break;
                case ClipboardNavigationButtonType.NextPage:
                case ClipboardNavigationButtonType.PreviousPage:
                    tabContentContainer.Sections.TryGetCurrentItem(out section);
                    break;
            }
        }
        else
        {
            tabContentContainer.Sections.TryGetCurrentItem(out section);
        }

        return section;
    }

    private void SetVisibleButtons(TabContentContainer tabContentContainer, ClipboardSection2D? section)
    {
        var isSectionNavigationVisible = false;
        var isPageNavigationVisible = false;

        // The property pattern also requires Sections to be non-null.
        if (tabContentContainer != null && tabContentContainer.ShowSectionNavigation && tabContentContainer.Sections is { ItemCount: > 1 })
        {
            isSectionNavigationVisible = true;
        }

        // A null section fails this pattern, which hides the page buttons.
        if (section is { Pages.ItemCount: > 1 })
        {
            isPageNavigationVisible = true;
        }

        foreach (var navigationButton in NavigationButtons)
        {
            switch (navigationButton.ClipboardNavigationButtonType)
            {
                // Buttons of any other type keep their current visibility.
                case ClipboardNavigationButtonType.PreviousPage or ClipboardNavigationButtonType.NextPage:
                    navigationButton.SetVisible(isPageNavigationVisible);
                    break;
                case ClipboardNavigationButtonType.PreviousSection or ClipboardNavigationButtonType.NextSection:
                    navigationButton.SetVisible(isSectionNavigationVisible);
                    break;
            }
        }
    }

    protected void SetVisibleButtons(TabContentContainer tabContentContainer,
        ClipboardNavigationButtonType? targetSection)
    {
        var section = GetTargetSection(tabContentContainer, targetSection);
        SetVisibleButtons(tabContentContainer, section);
    }

    public void SetVisibleButtons(TabContentContainer tabContentContainer)
    {
        // The cast selects the nullable-enum overload, since a bare null would match both it and
        // the section overload.
        SetVisibleButtons(tabContentContainer, (ClipboardNavigationButtonType?)null);
    }
    
    public void GoToSpecificIndex(int index)
    {
        // The controller moves first, then visibility is taken from the section at that same
        // index.
        ClipboardController.GotoIndex(index);
        SetVisibleButtons(index);
    }
    
    private void SetVisibleButtons(int sectionIndex)
    {
        var currentTabContent = ClipboardController.GetCurrentTabContent();
        // Without current tab content the buttons stay as they are, as they also do when the index
        // has no section.
        if (currentTabContent == null)
        {
            return;
        }
        
        if (currentTabContent.Sections.TryGetIndexItem(sectionIndex, out var section))
        {
            SetVisibleButtons(currentTabContent, section);
        }
    }
}
