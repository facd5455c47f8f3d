/*
 * Fills the clipboard's file-tab sections with one button per library file and passes user actions
 * on to the document viewer service. _Ready sets up the scene, then either spawns the buttons at
 * once or waits for the file library's load event. Pressing a button records it as
 * CurrentFileButton. A later RequestSpawn retrieves that document and clears the selection, while
 * CancelSpawn clears it without retrieving anything. A left click on the deposit zone raises
 * DepositZoneClicked, and RequestDespawn deposits a document by its interactable path.
 */
namespace Syvelio.DocumentViewer.UI;

using System;
using System.Collections.Generic;
using Foundation.DependencyInversion.Services;
using Foundation.Debug;
using Godot;
using Syvelio.Utilities;
using Syvelio.UI.Clipboard.Common;

[GlobalClass]
public partial class FileTabContentContainer : TabContentContainer
{
    public event Action<FileButton>? FileButtonPressed;
    public event Action? DepositZoneClicked;

    [Export] private Label _blockingLabel;
    [Export] private PackedScene _buttonPackedScene;
    [Export] private HoverableControl _dropToDepositLabel;

    private ClipboardNavigationController? _clipboardNavigationController;
    private IDocumentViewerService _documentViewerService;
    /// <summary>
    /// HoveredTriggers returns this same list, and nothing in this class adds to it, so callers
    /// fill and clear it.
    /// </summary>
    private List<BaseDocumentViewerTrigger> _hoveredTriggers = new();

    public FileButton? CurrentFileButton { get; private set; }
    public override bool ShowSectionNavigation { get; protected set; }
    public bool IsMouseInsideDropToDeposit => _dropToDepositLabel.IsMouseInside;
    public List<BaseDocumentViewerTrigger> HoveredTriggers => _hoveredTriggers;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _blockingLabel);
        AssertionExceptionCustom.AssertNotNull(this, _buttonPackedScene);
        AssertionExceptionCustom.AssertNotNull(this, _dropToDepositLabel);

        // The label stays shown until SpawnButtons runs, so if FileLibrary is null below, the
        // label is never hidden.
        _blockingLabel.Show();

        _dropToDepositLabel.GuiInput += OnDepositZoneGuiInput;

        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();

        // Searches the whole current scene recursively. When several controllers have a visible
        // parent Control, the last one found wins. If none matches, the field stays null and
        // category binding and Initialize are skipped.
        foreach (ClipboardNavigationController navController in HierarchyUtils.GetChildrenOfType<ClipboardNavigationController>(GetTree().CurrentScene, true))
        {
            Control? container = navController.GetParent() as Control;
            if (container != null && container.Visible)
            {
                _clipboardNavigationController = navController;
            }
        }

        // Category buttons are bound before any file button exists, since they only need the
        // controller's GoToSpecificIndex.
        foreach (ClipboardSection2D section in _sections)
        {
            if (section is FileTabClipboardSection fileTabClipboardSection)
            {
                SetCategoryButtons(fileTabClipboardSection);
            }
        }

        if (_documentViewerService.FileLibrary == null)
            return;

        if (_documentViewerService.FileLibrary.IsReady)
        {
            SpawnButtons();
        }
        else
        {
            // SpawnButtons removes this handler itself, so the buttons are spawned only once even
            // if the event fires again.
            _documentViewerService.FileLibrary.OnFileLibraryLoad += SpawnButtons;
        }
    }

    private void SpawnButtons()
    {
        foreach (ClipboardSection2D section in _sections)
        {
            if (section is FileTabClipboardSection fileTabClipboardSection)
            {
                SpawnButtons(fileTabClipboardSection);
            }
        }

        // Initialize is called only after buttons have been set on every file section.
        _clipboardNavigationController?.Initialize();

        // Guards against the label having been freed before a delayed load event arrives.
        if (GodotObject.IsInstanceValid(_blockingLabel))
        {
            _blockingLabel.Hide();
        }

        if (_documentViewerService.FileLibrary != null)
        {
            _documentViewerService.FileLibrary.OnFileLibraryLoad -= SpawnButtons;
        }
    }

    private void SetCategoryButtons(FileTabClipboardSection fileSection)
    {
        if (_clipboardNavigationController != null)
        {
            fileSection.SetCategoryButtons(_clipboardNavigationController.GoToSpecificIndex);
        }
    }

    private void SpawnButtons(FileTabClipboardSection fileSection)
    {
        // A null dictionary means this section gets no SetButtons call at all.
        Files.FileDictionary? files = _documentViewerService.FileLibrary?.GetFileDictionary(fileSection.FileType);
        if (files == null)
        {
            return;
        }

        Godot.Collections.Array<FileButton> buttons = new();

        foreach (string key in files.Keys())
        {
            // Keys whose scene root is not a FileButton are skipped, so a section can end up with
            // fewer buttons than the dictionary has keys.
            FileButton? button = SpawnButton(files[key]?.Name, key, fileSection.FileType);
            if (button != null)
            {
                buttons.Add(button);
            }
        }

        fileSection.SetButtons(buttons);
    }

    private FileButton? SpawnButton(string fileName, string key, Files.FileType fileType)
    {
        // The scene is loaded again by its resource path on every call, not instanced from the
        // exported field directly.
        Node? spawnedButtonNode = GD.Load<PackedScene>(_buttonPackedScene.ResourcePath).Instantiate();
        if (spawnedButtonNode is not FileButton spawnedButtonNodeFile)
        {
            return null;
        }

        spawnedButtonNodeFile.Initialize(fileName, key, fileType);

        // The selection is stored before the event is raised, so handlers can already read
        // CurrentFileButton.
        spawnedButtonNodeFile.ButtonDown += () =>
        {
            CurrentFileButton = spawnedButtonNodeFile;
            FileButtonPressed?.Invoke(spawnedButtonNodeFile);
        };

        return spawnedButtonNodeFile;
    }

    private void OnDepositZoneGuiInput(InputEvent @event)
    {
        // Only a left-button press counts. Releases and other buttons are ignored.
        if (@event is InputEventMouseButton mouseButton &&
            mouseButton.ButtonIndex == MouseButton.Left &&
            mouseButton.Pressed)
        {
            // Marks the input as handled so it stops here and goes no further.
            _dropToDepositLabel.AcceptEvent();
            DepositZoneClicked?.Invoke();
        }
    }

    public bool IsMouseInsideSection()
    {
        // Returns false when there is no current section or the current one is not a file tab
        // section.
        if (!Sections.TryGetCurrentItem(out ClipboardSection2D? section))
        {
            return false;
        }

        return section is FileTabClipboardSection fileTabSection && fileTabSection.IsMouseInside;
    }

    public void RequestSpawn(Vector3 spawnPosition, Vector3 spawningPlayerCameraPosition, string userId)
    {
        if (CurrentFileButton == null)
        {
            return;
        }

        _documentViewerService.RetrieveDocument(new RetrieveDocumentEventData(CurrentFileButton), spawnPosition, spawningPlayerCameraPosition, userId);
        // Clearing the selection makes a repeated request do nothing until another button is
        // pressed.
        CurrentFileButton = null;
    }

    public void CancelSpawn()
    {
        CurrentFileButton = null;
    }

    public void RequestDespawn(string interactablePath)
    {
        _documentViewerService.DepositDocument(new DepositDocumentEventData(interactablePath));
    }

    public void ShowDropToDeposit(bool enable)
    {
        if (!GodotObject.IsInstanceValid(_dropToDepositLabel))
        {
            return;
        }

        // The property is written only when the value actually changes.
        if (_dropToDepositLabel.Visible != enable)
        {
            _dropToDepositLabel.Visible = enable;
        }
    }
}
