namespace Syvelio.Authoring.Actions.Interactions.Drive;

using System;
using Godot;

/// <summary>
/// Sets the progress of the implemented drive interaction
/// </summary>
public abstract partial class SetDriveProgressAction : SyvelioAction
{
    /// <summary>
    /// Subclasses override this so each can export it with its own inspector hint.
    /// </summary>
    protected abstract float Progress { get; set; }
}
