/*
 * Kinds of viewable file; Document is zero and is therefore the default value.
 */
namespace Syvelio.DocumentViewer.Files;

public enum FileType {
    Document,
    Video,
    Image
}
