/*
 * Exposes a response's tags as a string-to-string dictionary through a getter only.
 */
using System.Collections.Generic;

namespace Syvelio.Cloud.Models.Base;

public interface IResponseWithTags
{
    public Dictionary<string, string> Tags { get; }
}
