using System;

namespace Syvelio.Cloud.Utilities;

public static class Base64EncodingUtils
{
    /// <summary>
    /// Encodes bytes using Base64 but applies normalization to make it usable in URLs.
    /// </summary>
    public static string ToUrlSafeB64(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);

        // Trims padding and maps '+' and '/' to '-' and '_'. For example 4 bytes encode to 8
        // characters, "==" is trimmed, and 6 remain.
        return Convert.ToBase64String(data)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// Decodes a Base64 Url-safe string, reversing changes done by <see cref="ToUrlSafeB64"/>.
    /// </summary>
    public static byte[] FromUrlSafeB64(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        return Convert.FromBase64String(PadB64(text
            .Replace('-', '+')
            .Replace('_', '/')));
    }

    private static string PadB64(string text)
    {
        // Restores padding to a multiple of 4. Length 6 gives 3 - 9 % 4 = 2 pads, and length 7
        // gives 1. Length 5 gives 0, which is not a valid Base64 length, so FromBase64String
        // throws.
        var padsNeeded = 3 - (text.Length + 3) % 4;

        if (padsNeeded == 0)
        {
            return text;
        }

        return text + new string('=', padsNeeded);
    }
}
