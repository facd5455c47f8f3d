/*
 * Declares the scenario operations of the cloud API: a paged listing, lookup by id and creation,
 * each returning its result inside CloudApiClientResponse. No update or delete call is declared
 * here.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IScenarioEndpoint
{
    public Task<CloudApiClientResponse<CloudApiPage<ScenarioResponse>>> GetPage(int pageSize, string? continueToken = null, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<ScenarioResponse>> GetById(string scenarioId, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<ScenarioResponse>> Create(CreateScenarioRequest request, CancellationToken cancellationToken = default);
}
