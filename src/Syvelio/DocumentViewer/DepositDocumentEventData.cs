/*
 * Carries the scene-tree path of a spawned viewer node that should be removed when a document is
 * deposited.
 */
using Godot;
using System;

namespace Syvelio.DocumentViewer;

public class DepositDocumentEventData : EventArgs
{
    public readonly string InteractableNodePath;

    public DepositDocumentEventData(string interactableNodePath)
    {
        InteractableNodePath = interactableNodePath;
    }
}
