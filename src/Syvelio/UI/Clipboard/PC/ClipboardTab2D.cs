using System;
using Godot;
using Godot.Bridge;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;

namespace Syvelio.UI.Clipboard.PC;

/// <summary>
 ///     Clase que representa una pestaña de la interfaz Clipboard, incluyendo contenido y metodos de evento
 /// </summary>
 [GlobalClass]
 public partial class ClipboardTab2D : Control, IClipboardTab
 {
  private readonly Color NormalColor = new(1, 1, 1);
  /// <summary>
  /// The second color is used only if the hex string cannot be parsed.
  /// </summary>
  private readonly Color SelectedColor = Color.FromString("d4e22e", new Color(1, 0, 1));
  [Export] public Godot.Button TabButton;
  public Texture2D Icon;

  public event EventHandler<IClipboardTab>? OnPressed;

  public PackedScene TabContent { get; set; }
  public IClipboardTab.TabButtonType TabType { get; set; }

  /// <summary>
  ///     Propiedad que obtien o establece el texto del <see cref="TabButton" />
  /// </summary>
  public string Text
  {
   get => TabButton.Text;
   set => TabButton.Text = value;
  }

  public override void _Ready()
  {
   AssertionExceptionCustom.AssertNotNull(this, TabButton);

   TabButton.Text = Text;
   // With no Icon set, the button keeps the icon it already has.
   if (Icon != null) TabButton.Icon = Icon;

   // Subscribed once here; nothing unsubscribes, so running _Ready again would raise OnPressed
   // twice per click.
   TabButton.Pressed += HandleButtonPressed;
  }

  public void SetSelected(bool selected)
  {
   // Modulate tints the whole button, including its text and icon.
   TabButton.Modulate = selected ? SelectedColor : NormalColor;
  }

  /// <summary>
  ///     Metodo que gestiona el evento cuando el <see cref="TabButton" /> recibe el evento
  ///     <see cref="BaseButton.Pressed" />
  /// </summary>
  private void HandleButtonPressed()
  {
   // The tab is both sender and argument, so listeners get it as an IClipboardTab without casting.
   OnPressed?.Invoke(this, this);
  }
 }
