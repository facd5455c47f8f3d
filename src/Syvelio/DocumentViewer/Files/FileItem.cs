/*
 * Holds the viewer's file model. FileItem carries a file's name, local path, cloud Id and type;
 * FileDictionary indexes items by Id; and FileTypeExtensions maps each FileType to the extensions
 * accepted for it.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation.Observability;

namespace Syvelio.DocumentViewer.Files;

public static class FileTypeExtensions
{
    public static Godot.Collections.Array<string> SupportedExtensions(this FileType fileType)
    {
        switch (fileType)
        {
            case FileType.Image:
                return ["png", "jpg", "jpeg", "webp"];
            case FileType.Video:
                return ["ogv"];
            case FileType.Document:
                return ["pdf"];
            // Unknown types log an error and get an empty list, so no extension matches them.
            default:
                Log.Write("File type not supported", LogLevel.Error);
                return [];
        }
    }
}

public class FileDictionary
{
    protected Dictionary<string, FileItem> Dictionary = [];

    public System.Collections.Generic.Dictionary<string, FileItem>.KeyCollection Keys()
    {
        return Dictionary.Keys;
    }

    public FileItem this[string key]
    {
        // Throws KeyNotFoundException for a missing key; TryGetValue is the non-throwing lookup.
        get => Dictionary[key];
    }

    public bool TryGetValue(string key, out FileItem value)
    {
        return Dictionary.TryGetValue(key, out value);
    }

    public void Add(FileItem value)
    {
        //Add if key not exists 
        if (value == null || string.IsNullOrEmpty(value.Id))
            return;
        // The first item stored under an Id wins; a later item with the same Id is discarded with
        // a warning.
        if(!Dictionary.TryAdd(value.Id, value))
        {
            Log.Write("same Key already exist in the dictionary", LogLevel.Warning);
        }
    }
}

public class FileItem
{
    public string? Name { get; set; }
    public string? Path { get; set; }
    public string? Id { get; set; }
    public FileType Type { get; set; }
    public bool IsCloud { get; set; }
}
