/*
 * A clipboard section that lays out file buttons for one file type, splitting them into vertical
 * pages inside a scroll container and handing the pages to SetupPages. It tracks whether the mouse
 * is over the section itself or its page container, and forwards each category button press to a
 * caller-supplied action with that button's index.
 */
using System.Collections.Generic;
using Godot;
using Godot.Collections;
using Syvelio.DocumentViewer.Files;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;

namespace Syvelio.DocumentViewer.UI;

public partial class FileTabClipboardSection : ClipboardSection2D
{
	[Export] private FileType _fileType;
	[Export] private ScrollContainer _scrollContainer = null!;
	[Export] private HoverableControl _pageContainer = null!;
	[Export] private TextureButton[] _categoryButtons = [];

	private bool _isMouseInsideSection;
	private int _maxButtonPerPages = 17;
	
	public FileType FileType => _fileType;
	public bool IsMouseInside => _isMouseInsideSection || _pageContainer.IsMouseInside;
	
	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _scrollContainer);
		AssertionExceptionCustom.AssertNotNull(this, _pageContainer);
		
		base._Ready();
		
		MouseEntered += OnMouseEntered;
		MouseExited += OnMouseExited;
	}
	
	public override void _ExitTree()
	{
		base._ExitTree();
		
		if (IsConnected(Control.SignalName.MouseEntered, Callable.From(OnMouseEntered))) MouseEntered -= OnMouseEntered;
		if (IsConnected(Control.SignalName.MouseExited, Callable.From(OnMouseExited))) MouseExited -= OnMouseExited;
	}
	
	private void OnMouseExited()
	{
		_isMouseInsideSection = false;
	}

	private void OnMouseEntered()
	{
		_isMouseInsideSection = true;
	}
	
	public void SetCategoryButtons(System.Action<int> action)
	{
		for (var i = 0; i < _categoryButtons.Length; i++)
		{
			// Copying the loop variable gives each closure its own value, so the third button
			// invokes the action with 2.
			var index = i;
			_categoryButtons[i].Pressed += () => { action.Invoke(index); };
		}
	}

	public void SetButtons(Array<FileButton> fileButtons)
	{
		// Returns without adding anything if the scroll container has been freed.
		if (!GodotObject.IsInstanceValid(_scrollContainer)) return;

		var pages = new List<Control>();
		for (var i = 0; i < fileButtons.Count; i++)
		{
			// A page starts at indices 0, 17, 34 and so on, so 40 buttons give pages of 17, 17 and
			// 6.
			if (i % _maxButtonPerPages == 0)
			{
				var scrollViewPage = new VBoxContainer
				{
					SizeFlagsHorizontal = SizeFlags.ExpandFill,
					LayoutMode = 1,
					AnchorsPreset = (int)LayoutPreset.FullRect
				};
				
				pages.Add(scrollViewPage);
				_scrollContainer.AddChild(scrollViewPage);
			}
			
			// Always has a page here, because index 0 creates one first.
			pages[^1].AddChild(fileButtons[i]);
		}
		
		SetupPages(pages);
	}
}
