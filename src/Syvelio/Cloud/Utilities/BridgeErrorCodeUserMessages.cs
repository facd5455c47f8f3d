using Godot;
using Syvelio.Cloud.Models.Base;

namespace Syvelio.Cloud.Utilities;

/// <summary>
/// Extensions to convert unwrapped CloudErrorCodeException into user facing messages.
///
/// Has localized text for titles and descriptions that are mapped from error codes. Error codes not on the list get a generic message.
/// </summary>
public static class BridgeErrorCodeUserMessages
{
    /// <summary>
    /// Only the known error codes get a specific title; every other code, including null, falls to
    /// the generic admin-contact message.
    /// </summary>
    public static (string Title, string Description) ConvertToTitleAndMessage(this CloudErrorCodeException e,
        Node context)
    {
        (string Title, string Description) messages = e.CloudErrorCode switch
        {
            // Permission related
            "bridge-009-insufficientuserrole" => (
                Title: context.Tr("USER_ROLE_ISSUE"),
                Description: context.Tr("INSUFFICIENT_USER_ROLE")),
            "bridge-013-emailnotverified" => (
                Title: context.Tr("ACCOUNT_ERROR"),
                Description: context.Tr("EMAIL_NOT_VERIFIED")),
            
            // Server and capacity related
            "bridge-014-roomserverhosterror" => (
                Title: context.Tr("SERVER_ERROR"),
                Description: context.Tr("SERVER_BUSY_TRY_AGAIN")),
            
            // Generic errors
            _ => (
                Title: context.Tr("ERROR"),
                Description: context.Tr("WEB_REQUEST_ERROR_CONTACT_ADMIN"))
        };

        return AppendErrorCode(messages, e);
    }

    private static (string Title, string Description) AppendErrorCode(
        (string Title, string Description) content, CloudErrorCodeException e)
    {
        // The raw code is always appended, so users can quote it even when they get the generic
        // message.
        return (content.Title, content.Description + $"\n\nError code: {e.CloudErrorCode}.");
    }
}
