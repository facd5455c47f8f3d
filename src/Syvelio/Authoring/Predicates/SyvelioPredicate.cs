/*
 * Abstract base for editor-placed nodes that answer a yes-or-no question through Evaluate.
 */
using Godot;

namespace Syvelio.Authoring.Predicates;

[GlobalClass, Icon("./Icons/help.svg")]
public abstract partial class SyvelioPredicate : Node
{
  public abstract bool Evaluate();
}
