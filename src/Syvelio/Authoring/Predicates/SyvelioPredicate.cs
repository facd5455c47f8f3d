using Godot;

namespace Syvelio.Authoring.Predicates;

[GlobalClass, Icon("./Icons/help.svg")]
[ScriptPath("res://addons/Syvelio/Authoring/Predicates/SyvelioPredicate.cs")]
public abstract partial class SyvelioPredicate : Node
{
  /// <summary>
  /// Checked by the scene's conditions; some implementations clear their state when read.
  /// </summary>
  public abstract bool Evaluate();
}
