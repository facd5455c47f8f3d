/*
 * Climbs from a control through its Control ancestors and returns the first enabled button,
 * editable LineEdit or TextEdit, any ScrollBar or editable Slider, or null when none is found.
 */
using Godot;
using Godot.Collections;

namespace Syvelio.UI;

public static class InteractiveControls
{
  public static Control Nearest(this Control control)
  {
    for (var current = control; current != null; current = current.GetParent() as Control)
    {
      if (current is BaseButton button && !button.Disabled)
        return current;

      if (current is LineEdit { Editable: true })
        return current;

      if (current is TextEdit { Editable: true })
        return current;

      if (current is ScrollBar or Slider { Editable: true })
        return current;
    }
    return null;
  }
}
