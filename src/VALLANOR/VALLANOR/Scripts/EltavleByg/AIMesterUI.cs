/*
 * Runs a chat panel that toggles between an open and a closed view, posts typed text as a
 * conversation element and answers it with a second element. The answer shows an animated dot
 * sequence, then fixed text. The send, close and scroll handlers share the scroll container. Every
 * layout change re-pins it to the bottom, so the newest element stays visible.
 */
using System.Threading.Tasks;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class AIMesterUI : Control
{
	[Export] private Button _openButton;
	[Export] private Button _closeButton;
	[Export] private Button _sendButton;
	[Export] private Control _openUI;
	[Export] private Control _closedUI;
	[Export] private TextEdit _inputField;
	[Export] private VBoxContainer _conversationParent;
	[Export] private PackedScene _conversationElementScene;
	[Export] private ScrollContainer _scrollContainer;

	public override void _Ready()
	{
		base._Ready();
		// Every exported reference is checked up front, so a missing assignment fails when the
		// node enters the tree rather than on a later button press.
		AssertionExceptionCustom.AssertNotNull(this, _openButton);
		AssertionExceptionCustom.AssertNotNull(this, _closeButton);
		AssertionExceptionCustom.AssertNotNull(this, _sendButton);
		AssertionExceptionCustom.AssertNotNull(this, _openUI);
		AssertionExceptionCustom.AssertNotNull(this, _closedUI);
		AssertionExceptionCustom.AssertNotNull(this, _inputField);
		AssertionExceptionCustom.AssertNotNull(this, _conversationParent);
		AssertionExceptionCustom.AssertNotNull(this, _conversationElementScene);
		AssertionExceptionCustom.AssertNotNull(this, _scrollContainer);

		_openButton.Pressed += OnOpenButtonPressed;
		_closeButton.Pressed += OnCloseButtonPressed;
		_sendButton.Pressed += OnSendButtonPressed;
		// Re-scrolling whenever the vertical bar's range changes keeps the view at the bottom as
		// elements are added or grow.
		_scrollContainer.GetVScrollBar().Changed += OnScrollBarChanged;
		
		// Children placed in the editor are removed; QueueFree frees them at the end of the frame,
		// not immediately.
		var children = _conversationParent.GetChildren();
		foreach (var child in children)
		{
			child.QueueFree();
		}
	}

	public override void _Input(InputEvent @event)
	{
		// Tab closes the panel on key press, Escape only on key release.
		if (@event is InputEventKey { PhysicalKeycode: Key.Tab, Pressed: true })
		{
			OnCloseButtonPressed();
			return;
		}

		if (@event is InputEventKey { PhysicalKeycode: Key.Escape, Pressed: false })
		{
			OnCloseButtonPressed();
		}
	}

	private void OnOpenButtonPressed()
	{
		_openUI.Show();
		_closedUI.Hide();
	}

	private void OnCloseButtonPressed()
	{
		_openUI.Hide();
		_closedUI.Show();
	}

	private void OnSendButtonPressed()
	{
		// The scroll is requested before the empty-input check, so it happens even when nothing is
		// sent; int.MaxValue is clamped to the end of the scroll range.
		_scrollContainer.SetDeferred("scroll_vertical", int.MaxValue);
		var inputFieldText = _inputField.Text;
		if (string.IsNullOrEmpty(inputFieldText))
		{
			return;
		}

		var conversationElement = _conversationElementScene.Instantiate<AIMesterConversationElement>();
		conversationElement.SetText(inputFieldText);
		// User messages use Setup(false); replies in GenerateReply use Setup(true).
		conversationElement.Setup(false);
		_conversationParent.AddChild(conversationElement);
		_inputField.Text = "";

		// Not awaited, so this handler returns at once; sending again before a reply finishes
		// starts a second reply running alongside it.
		GenerateReply();
	}

	private async void GenerateReply()
	{
		// Small delay needed before adding new element to make sure that the scroll container catches up with the scrolling properly.
		await Task.Delay(100);
		
		// Prepare new AI Mester Conversation Element.
		AIMesterConversationElement newReply = _conversationElementScene.Instantiate<AIMesterConversationElement>();
		_conversationParent.AddChild(newReply);
		// ShrinkEnd plus TopRight pushes replies to the right edge, while user messages keep the
		// scene's own layout.
		newReply.SizeFlagsHorizontal = SizeFlags.ShrinkEnd;
		newReply.SetAnchorsPreset(LayoutPreset.TopRight);
		newReply.Setup(true);
		
		// Animate loading screen.
		for (int i = 0; i < 3; i++)
		{
			newReply.SetText(".");
			await Task.Delay(400);
			newReply.SetText("..");
			await Task.Delay(400);
			newReply.SetText("...");
			await Task.Delay(400);
		}
		
		// The final text is a fixed string; nothing here is computed from the user's message.
		newReply.SetText("Her vil AI mester komme med sit svar.");
	}

	private void OnScrollBarChanged()
	{
		_scrollContainer.SetDeferred("scroll_vertical", int.MaxValue);
	}
}
