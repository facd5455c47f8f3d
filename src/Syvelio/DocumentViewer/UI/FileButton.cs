/*
 * A button that shows a file name in its exported label and keeps the key and file type it was
 * initialized with, plus a separately set size.
 */
using Godot;
using Syvelio.DocumentViewer.Files;

namespace Syvelio.DocumentViewer.UI;

public partial class FileButton : Button
{
	[Export] private Label _fileNameLabel = null!;
	
	public string AttachedFileKey { get; private set; } = string.Empty;
	
	public FileType AttachedFileType { get; private set; }
	public int SelectedSize { get; private set; }

	public void SetSelectedSize(int value)
	{
		SelectedSize = value;
	}

	public void Initialize(string fileName, string key, FileType fileType)
	{
		// _fileNameLabel is only asserted non-null by its declaration, so it must be assigned in
		// the scene before this runs.
		_fileNameLabel.Text = fileName;
		AttachedFileKey = key;
		AttachedFileType = fileType;
	}
}
