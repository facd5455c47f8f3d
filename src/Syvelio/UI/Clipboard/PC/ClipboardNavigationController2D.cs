using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.PC;

/// <summary>
 ///     Control `ClipboardNavigationController2D`, realiza el control del contenido de <see cref="ClipboardController2D" />.
 /// </summary>
 public partial class ClipboardNavigationController2D : Common.ClipboardNavigationController
 {
  /// <summary>
  ///     Referencia al componente Clipboard, el cua contiene el diseño del control.
  /// </summary>
  [Export]
  public Clipboard2D Clipboard;
  
  /// <summary>
  /// Resolves through the exported Clipboard, so it holds only once Clipboard is assigned, which
  /// _Ready asserts.
  /// </summary>
  protected override Common.ClipboardController ClipboardController => Clipboard.Controller;

  public override void Initialize()
  {
   var tabContent = Clipboard.Controller.GetCurrentTabContent();

   // A null tab content leaves the button visibility unchanged.
   if (tabContent != null) SetVisibleButtons(tabContent);
  }

  public override void _Ready()
  {
   base._Ready();
   AssertionExceptionCustom.AssertNotNull(this, Clipboard);
  }

  protected override void OnNavigationButtonPressed(Common.ClipboardNavigationButtonType clipboardNavigationButtonType)
  {
   // The action runs first so the buttons shown match the tab it lands on, not the one it left.
   PerformButtonAction(Clipboard.Controller, clipboardNavigationButtonType);

   var tabContent = Clipboard.Controller.GetCurrentTabContent();
   // The pressed button type is passed on so the visibility update can take into account which
   // button caused it.
   if (tabContent != null) SetVisibleButtons(tabContent, clipboardNavigationButtonType);
  }
 }
