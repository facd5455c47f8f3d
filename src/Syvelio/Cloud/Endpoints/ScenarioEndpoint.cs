/*
 * Reads and creates scenarios through the cloud API: paged listing, lookup by id appended after a
 * slash on Endpoint, and posting a CreateScenarioRequest to Endpoint itself.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public class ScenarioEndpoint : CloudEndpoint, IScenarioEndpoint
{
	public ScenarioEndpoint( ICloudApiClient apiClient) : base(apiClient, "scenarios") {}

	public async Task<CloudApiClientResponse<CloudApiPage<ScenarioResponse>>> GetPage(int pageSize,
		string continueToken = null, CancellationToken cancellationToken = default)
	{
		// A page size of 0 is replaced by 100 before the call, so GetPage(0) asks for 100 items
		// while GetPage(25) keeps 25; negative values pass through unchanged.
		pageSize = pageSize == 0 ? 100 : pageSize;
		return await ApiClient.GetPage<ScenarioResponse>(Endpoint, pageSize, continueToken, cancellationToken);
	}

	public async Task<CloudApiClientResponse<ScenarioResponse>> GetById(string scenarioId,
		CancellationToken cancellationToken = default)
	{
		return await ApiClient.Get<ScenarioResponse>(Endpoint + "/" + scenarioId, cancellationToken);
	}

	public async Task<CloudApiClientResponse<ScenarioResponse>> Create(CreateScenarioRequest request,
		CancellationToken cancellationToken = default)
	{
		return await ApiClient.Post<CreateScenarioRequest, ScenarioResponse>(Endpoint, request, cancellationToken);
	}
}
