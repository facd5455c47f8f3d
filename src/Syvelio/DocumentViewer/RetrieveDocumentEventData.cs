/*
 * Snapshots the file type, key and chosen size from a selected FileButton, storing the type as an
 * int so it can be passed as an RPC argument.
 */
using Godot;
using System;
using Syvelio.DocumentViewer.UI;

namespace Syvelio.DocumentViewer;

public class RetrieveDocumentEventData : EventArgs
{
    public readonly int FileType;
    public readonly string Key;
    public readonly int Size;

    public RetrieveDocumentEventData(FileButton selectedFileButton)
    {
        FileType = (int)selectedFileButton.AttachedFileType;
        Key = selectedFileButton.AttachedFileKey;
        Size = selectedFileButton.SelectedSize;
    }
}
