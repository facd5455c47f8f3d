/*
 * Contract for cloud objects that carry a settable string id and a creation timestamp.
 */
using System;

namespace Syvelio.Cloud.Models.Base;

public interface IIdentifiableCloudObject
{
    public string Id { get; set; }
    public DateTime CreatedAt { get; set; }
}
