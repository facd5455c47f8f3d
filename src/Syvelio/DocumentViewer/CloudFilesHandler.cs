/*
 * Fetches the logged-in user's cloud files and turns the usable ones into FileItem entries for the
 * viewer. GetAllUserFileItems drives the flow: it checks login, calls GetAllUserFiles for one page
 * request, filters by the current online scenario, then sorts each file into Image, Video or
 * Document using NormalizeExtension and the supported-extension lists. Each item gets a path under
 * the user cache folder. GetUserFileById fetches one file's metadata on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Models;
using Syvelio.DocumentViewer.Files;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Godot;

namespace Syvelio.DocumentViewer;

public class CloudFilesHandler
{
    private readonly ICloudClient _cloudClient = AppServiceLocator.Get<ICloudClient>();
    private readonly ICloudAuthentication _cloudAuthentication = AppServiceLocator.Get<ICloudAuthentication>();

    private readonly CancellationTokenSource _cancellation = new();

    private readonly ILocalPlayerInfoService _localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

    private const string UserFileCache = "user://fileTemp";

    public async Task<List<FileItem>> GetAllUserFileItems()
    {
        List<FileItem> files = new();
        // When not logged in, the method returns an empty list without calling the cloud.
        if (!_cloudAuthentication.IsLoggedIn)
        {
            Log.Write("Cant get user file items because user is not logged in.", LogLevel.Debug);
            return files;
        }
        
        var cloudFiles = await GetAllUserFiles(_cancellation.Token);

        // filter by scenrios if in a session mode with a scenario
        var sessionMode = _localPlayerInfoService.GetSessionMode();
        if (sessionMode is SessionModeOnline sessionModeOnline)
        {
            // Files with no scenario ids are kept in every scenario. Other files are kept only
            // when their list holds the current scenario id. Outside SessionModeOnline, no filter
            // is applied.
            cloudFiles = cloudFiles.Where(response => response.ScenarioIds.Count == 0 ||
                                                      response.ScenarioIds.Contains(sessionModeOnline.Scenario.Id))
                .ToList();
        }

        foreach (var response in cloudFiles)
        {
            FileType fileType;
            // The lowercased content type is reduced to letters and digits before the lookup, so a
            // value like ".JPG" becomes "jpg".
            string extension = NormalizeExtension(response.ContentType.ToLower());
            // The order of the checks decides the type when an extension is in more than one list:
            // image wins, then video, then document.
            if(FileTypeExtensions.SupportedExtensions(FileType.Image).Contains(extension))
            {
                fileType = FileType.Image;
            }
            else if(FileTypeExtensions.SupportedExtensions(FileType.Video).Contains(extension))
            {
                fileType = FileType.Video;
            }
            else if(FileTypeExtensions.SupportedExtensions(FileType.Document).Contains(extension))
            {
                fileType = FileType.Document;
            }
            else
            {
                // An unsupported type is logged at debug level and skipped, not raised as an
                // error.
                Log.Write($"Cant get {response.DisplayName} because {extension} is not supported.", LogLevel.Debug);
                continue;
            }

            FileItem fileItem = new FileItem();
            fileItem.Name = response.DisplayName;
            fileItem.Id = response.Id;
            // The file name is the Md5Text of the id, so the same id always maps to the same cache
            // path. The suffix uses the lowercased but unnormalized content type, so it can differ
            // from the extension used for classification.
            fileItem.Path = $"{UserFileCache}/{response.Id.Md5Text()}.{response.ContentType.ToLower()}";
            fileItem.Type = fileType;
            fileItem.IsCloud = true;

            files.Add(fileItem);
        }

        return files;
    }

    public async Task<UserFileResponse> GetUserFileById(string fileId)
    {
        var response = await _cloudClient.UserFiles.GetById(fileId, default);
        // A null Data throws InvalidOperationException. No cancellation token is passed here.
        return response.Data ?? throw new InvalidOperationException();
    }
    
    private async Task<List<UserFileResponse>> GetAllUserFiles(CancellationToken cancellationToken)
    {
        var response = await _cloudClient.UserFiles.GetPage(-1, null, cancellationToken);
        // This check throws on a failed response before Data is read.
        response.ThrowOnInvalidResponse("Failed to get user file");

        return response.Data.Items.ToList();
    }

    /// <summary>
    /// char.IsLetterOrDigit also keeps non-ASCII letters and digits.
    /// </summary>
    private static string NormalizeExtension(string extension)
    {
        var builder = new StringBuilder(extension.Length);
        foreach (var c in extension.Where(char.IsLetterOrDigit))
        {
            builder.Append(c);
        }

        return builder.ToString();
    }
}
