/*
 * Abstract Godot node base; each subclass implements Perform with its own action.
 */
using Godot;

#nullable enable

namespace Syvelio.Authoring.Actions;

[GlobalClass]
[Icon("./Icons/bolt.svg")]
public abstract partial class SyvelioAction : Node
{
    public abstract void Perform();
}
