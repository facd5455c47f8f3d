/*
 * Builds in-memory catalogs of image, video and document files for a Godot scene. On entering the
 * tree the node registers itself with the document viewer service obtained from the service
 * locator. It clears that registration on exit only if the service still points to it. _Ready
 * fills the dictionaries from loose files in the exported folders, adds each subfolder of the
 * document folder as one document, then awaits the cloud items before setting IsReady and raising
 * OnFileLibraryLoad. Callers fetch a catalog by type and can expand a folder document into its
 * image paths.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Syvelio.DocumentViewer.Files;

public partial class FileLibrary : Node
{
    /// <summary>
    /// Suffix stripped in LoadMultiImageDocuments(string): an entry "p1.png.import" yields
    /// "p1.png".
    /// </summary>
    private string _usableAssetExtension = ".import";

    // Documents can be a single pdf file of a multiple iamge folder
    private FileDictionary _documentsDictionary = new FileDictionary();
    private FileDictionary _imagesDictionary = new FileDictionary();
    private FileDictionary _videosDictionary = new FileDictionary();

    [Export] private string _documentsBaseFolderPath;
    [Export] private string _videosBaseFolderPath;
    [Export] private string _imagesBaseFolderPath;

    private CloudFilesHandler _cloudFilesHandler = new CloudFilesHandler();
    private IDocumentViewerService _documentViewerService;

    /// <summary>
    /// Raised once, after local and cloud loading both succeed; a subscriber attaching later misses
    /// it, so check IsReady first.
    /// </summary>
    public Action OnFileLibraryLoad { get; set; }
    public bool IsReady { get; private set; }


    public override void _EnterTree()
    {
        _documentViewerService = AppServiceLocator.Get<IDocumentViewerService>();
        _documentViewerService.FileLibrary = this;
    }

    /// <summary>
    /// Any exception in the steps below lands in this catch, is logged, and leaves IsReady false
    /// with no load callback. Cloud items are added after the local ones.
    /// </summary>
    public override async void _Ready()
    {
        try
        {
            LoadLocalFiles(_imagesBaseFolderPath, FileType.Image, _imagesDictionary);
            LoadLocalFiles(_videosBaseFolderPath, FileType.Video, _videosDictionary);
            LoadLocalFiles(_documentsBaseFolderPath, FileType.Document, _documentsDictionary);

            LoadMultiImageDocuments();

            await LoadCloudFiles();

            IsReady = true;

            OnFileLibraryLoad?.Invoke();
        }
        catch(Exception exception)
        {
            Log.Write(exception.ToString(), LogLevel.Error, shouldDisplayPopup: true);
        }
    }

    public override void _ExitTree()
    {
        // Skips clearing when another library has already replaced this one in the service.
        if (_documentViewerService?.FileLibrary == this)
            _documentViewerService.FileLibrary = null;
    }

    private async Task LoadCloudFiles()
    {
        var cloudItems = await _cloudFilesHandler.GetAllUserFileItems();

        foreach (FileItem fileItem in cloudItems)
        {
            switch (fileItem.Type)
            {
                case FileType.Image:
                    _imagesDictionary.Add(fileItem);
                    break;
                case FileType.Video:
                    _videosDictionary.Add(fileItem);
                    break;
                case FileType.Document:
                    _documentsDictionary.Add(fileItem);
                    break;
                default:
                    // An unknown type is logged and skipped; the remaining cloud items still load.
                    Log.Write($"File type {fileItem.Type} is not supported", LogLevel.Error, shouldDisplayPopup: true);
                    break;
            }
        }
    }

    private static void LoadLocalFiles(string baseFolderPath, FileType fileType, FileDictionary associatedDictionary)
    {
        // A missing path is skipped silently, while an unopenable folder is logged by
        // LoadDirectoryPath and yields an empty list.
        if (string.IsNullOrEmpty(baseFolderPath))
            return;

        Array<string> filePaths = LoadDirectoryPath(baseFolderPath);
        if (filePaths.Count == 0)
            return;

        // Uses the associated FileType to get the supported extension and compares with the file extion at the files path
        Array<string> supportedExtensions = fileType.SupportedExtensions();
        foreach (var filePath in filePaths)
        {
            // The extension comes without its dot and is lowercased first, so "Photo.JPG" is
            // looked up as "jpg".
            if (supportedExtensions.Contains(filePath.GetExtension().ToLower()))
            {
                // The path is joined without a separator, so the base folder path must end with
                // "/" to form a valid path.
                FileItem fileItem = new FileItem
                {
                    Name = Path.GetFileNameWithoutExtension(filePath),
                    Path = baseFolderPath + filePath,
                    Type = fileType
                };
                // The Id is the MD5 text of the full path, so the same location always gives the
                // same Id.
                fileItem.Id = fileItem.Path.Md5Text();
                associatedDictionary.Add(fileItem);
            }

        }
    }

    // Multi file image docs are handled differently: each folder is one document
    private void LoadMultiImageDocuments()
    {
        if (string.IsNullOrEmpty(_documentsBaseFolderPath))
            return;

        Array<string> filePaths = LoadDirectoryPath(_documentsBaseFolderPath, true);
        if (filePaths.Count == 0)
            return;

        foreach (var filePath in filePaths)
        {
            // The folder name itself is the document name, and the path is joined the same way as
            // in LoadLocalFiles.
            FileItem fileItem = new FileItem
            {
                Name = filePath,
                Path = _documentsBaseFolderPath + filePath,
                Type = FileType.Document
            };
            fileItem.Id = fileItem.Path.Md5Text();
            _documentsDictionary.Add(fileItem);
        }
    }

    /// <summary>
    /// With isLoadFolder true only subdirectories are listed, otherwise only files. Names are
    /// returned relative to path.
    /// </summary>
    private static Array<string> LoadDirectoryPath(string path, bool isLoadFolder = false)
    {
        var filePaths = new Array<string>();
        var directoryAccess = DirAccess.Open(path);

        if (directoryAccess == null)
        {
            Log.Write("Cannot open directory path " + path, LogLevel.Error, shouldDisplayPopup: true);
            return filePaths;
        }

        directoryAccess.ListDirBegin();

        var fileName = directoryAccess.GetNext();
        // GetNext returns an empty string once the listing is exhausted.
        while (fileName != "")
        {
            if (isLoadFolder)
            {
                if (directoryAccess.CurrentIsDir())
                {
                    filePaths.Add(fileName);
                }
            }
            else
            {
                if (!directoryAccess.CurrentIsDir())
                {
                    filePaths.Add(fileName);
                }
            }

            fileName = directoryAccess.GetNext();
        }

        // Ends the listing started by ListDirBegin.
        directoryAccess.ListDirEnd();

        return filePaths;
    }

    // A fileItem is the Path, Name, Type and Hash of the file
    public FileDictionary GetFileDictionary(FileType type)
    {
        switch (type)
        {
            case FileType.Image:
                return _imagesDictionary;
            case FileType.Video:
                return _videosDictionary;
            case FileType.Document:
                return _documentsDictionary;
            default:
                Log.Write($"File type {type} is not supported", LogLevel.Error, shouldDisplayPopup: true);
                // Callers get null for an unsupported type and must check for it.
                return null;
        }
    }

    // Getting the images from the multipage directory
    public Array<string> LoadMultiImageDocuments(string path)
    {
        var filepaths = new Array<string>();
        Array<string> imageFiles = LoadDirectoryPath(path);

        foreach (var filePath in imageFiles)
        {
            // Only ".import" entries count: "p1.png.import" becomes path + "/p1.png", while a bare
            // "p1.png" is ignored.
            if (filePath.EndsWith(_usableAssetExtension))
            {
                string fileNameWithExtension = filePath[..^_usableAssetExtension.Length];
                if (FileType.Image.SupportedExtensions().Contains(fileNameWithExtension.GetExtension().ToLower()))
                    filepaths.Add(path + "/" + fileNameWithExtension);

            }
        }

        return filepaths;
    }
}
