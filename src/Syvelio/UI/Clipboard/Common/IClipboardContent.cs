/*
 * Declares clipboard content that takes an alpha value and a Godot Control.
 */
using Godot;

namespace Syvelio.UI.Clipboard.Common;

public interface IClipboardContent
{
    void SetAlpha(float alpha);
    void SetContent(Control content);
}
