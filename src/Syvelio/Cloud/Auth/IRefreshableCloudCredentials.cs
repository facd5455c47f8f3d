/*
 * Cloud credentials that can be read, refreshed at once, or refreshed only when near expiry.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Syvelio.Cloud.Auth;

public interface IRefreshableCloudCredentials
{
    ICloudCredentials Get();
    Task Refresh(CancellationToken cancellationToken);
    Task RefreshIfExpiring(CancellationToken cancellationToken);
}
