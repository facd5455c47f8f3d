/*
 * Drives a tabbed clipboard by keeping the selected tab plus an instance of its content scene, and
 * moving between tabs, sections and pages. Initialize must run first; it needs at least one tab,
 * shows the first tab's content and subscribes to every tab's press event. Each move checks that
 * its target exists, then runs through FadeWith: the content fades out, the change applies at full
 * fade, then the content fades back in. Because of this, the getters return the old tab and
 * content until halfway through the animation.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Common;

public class ClipboardController
{
    private readonly Node owner;
    private readonly IReadOnlyList<IClipboardTab> tabs;
    private readonly IClipboardContent content;
    private readonly IClipboardNavigationController navigationController;
    private readonly float animationTime;
    private readonly Tween.TransitionType transitionType;

    private IClipboardTab _currentTab;
    private TabContentContainer _currentTabContent;

    public ClipboardController(Node owner,
        IReadOnlyList<IClipboardTab> tabs,
        IClipboardContent content,
        IClipboardNavigationController navigationController,
        float animationTime = 0.2f,
        Tween.TransitionType transitionType = Tween.TransitionType.Cubic)
    {
        this.owner = owner;
        this.tabs = tabs;
        this.content = content;
        this.navigationController = navigationController;
        this.animationTime = animationTime;
        this.transitionType = transitionType;
    }

    public void Initialize()
    {
        if (tabs.Count < 1)
        {
            throw new AssertionException("Clipboard should have at least one tab.");
        }

        // Only index 0 has its content instanced here; the other tabs are just deselected and
        // hooked to the press handler.
        for (var i = 0; i < tabs.Count; i++)
        {
            if (i == 0)
            {
                _currentTab = tabs[i];
                _currentTabContent =
                    tabs[i].TabContent.Instantiate<TabContentContainer>();
                content.SetContent(_currentTabContent);
                navigationController.SetVisibleButtons(_currentTabContent);
            }

            tabs[i].SetSelected(i == 0);
            tabs[i].OnPressed += HandleTabPressed;
        }
    }

    public IClipboardTab GetCurrentTab()
    {
        return _currentTab;
    }
    
    public TabContentContainer GetCurrentTabContent()
    {
        return _currentTabContent;
    }

    public void GotoIndex(int index)
    {
        // Returns with no fade when nothing is loaded or the index is out of range.
        if (_currentTabContent == null || !_currentTabContent.Sections.HasIndex(index))
        {
            return;
        }

        FadeWith(() =>
        {
            _currentTabContent.Sections.TryGoToIndex(index, out _);
        });
    }

    public void GoToTab(IClipboardTab newTab, bool forcePrimaryMap = false)
    {
        // With forcePrimaryMap set, newTab is ignored and the first tab of type PrimaryMap is
        // chosen. If no such tab exists, nothing happens.
        if (forcePrimaryMap)
        {
            foreach (var tab in tabs)
            {
                if (tab.TabType != IClipboardTab.TabButtonType.PrimaryMap)
                {
                    continue;
                }

                HideTabsAndSetCurrentTab(tab);
                break;
            }
        }
        else
        {
            HideTabsAndSetCurrentTab(newTab);
        }
    }

    private void HideTabsAndSetCurrentTab(IClipboardTab newTab)
    {
        // All tabs are deselected at once, while the new tab is selected only later, inside the
        // fade callback.
        foreach (var hideTab in tabs)
        {
            hideTab.SetSelected(false);
        }
        FadeWith(() =>
        {
            _currentTab = newTab;
            // A new content instance is built on every switch, even back to the same tab, so the
            // previous instance and its Sections state are replaced.
            _currentTabContent = _currentTab.TabContent.Instantiate<TabContentContainer>();
            content.SetContent(_currentTabContent);
            _currentTab.SetSelected(true);
            navigationController.SetVisibleButtons(_currentTabContent);
        });
    }

    public void GoToNextSection()
    {
        if (_currentTabContent == null || !_currentTabContent.Sections.HasNext())
        {
            return;
        }

        FadeWith(() =>
        {
            _currentTabContent.Sections.TryGoNextItem(out _);
        });
    }

    public void GoToPreviousSection()
    {
        if (_currentTabContent == null || !_currentTabContent.Sections.HasPrevious())
        {
            return;
        }

        FadeWith(() =>
        {
            _currentTabContent.Sections.TryGoPreviousItem(out _);
        });
    }

    public void GoToNextPage()
    {
        // The section captured here is the one whose page changes in the callback, even if the
        // current section moves during the fade-out.
        if (_currentTabContent == null
            || !_currentTabContent.Sections.TryGetCurrentItem(out var section)
            || !section.Pages.HasNext())
        {
            return;
        }

        FadeWith(() =>
        {
            section.Pages.TryGoNextItem(out _);
        });
    }

    public void GoToPreviousPage()
    {
        if (_currentTabContent == null
            || !_currentTabContent.Sections.TryGetCurrentItem(out var section)
            || !section.Pages.HasPrevious())
        {
            return;
        }

        FadeWith(() =>
        {
            section.Pages.TryGoPreviousItem(out _);
        });
    }

    private void FadeWith(Action action)
    {
        var tween = owner.CreateTween();
        // Each half of the fade uses half of animationTime. With the default 0.2, alpha goes 1 to
        // 0 over 0.1 s, the action runs, then alpha goes 0 to 1 over 0.1 s.
        tween.TweenMethod(Callable.From<float>((alpha) =>
        {
            content.SetAlpha(alpha);
        }), 1, 0, animationTime*0.5f)
            .SetTrans(transitionType);
       
        tween.TweenCallback(Callable.From(action.Invoke));

        tween.TweenMethod(Callable.From<float>((alpha) =>
            {
                content.SetAlpha(alpha);
            }), 0, 1, animationTime*0.5f)
            .SetTrans(transitionType);
        tween.Play();
    }

    private void HandleTabPressed(object sender, IClipboardTab pressedTab)
    {
        GoToTab(pressedTab);
    }
}
