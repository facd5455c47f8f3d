/*
 * Wraps the cloud client's room container, room instance, room server and scenario endpoints into
 * session operations for the lobby: finding and listing sessions, creating a session with its
 * default and breakout room instances, and bringing up a hosted room server to join. Most calls
 * unwrap a cloud response and turn failures into exceptions, raising CloudErrorCodeException when
 * the response carries a cloud error code and a plain Exception otherwise. Session creation must
 * run in a fixed order: container first, then breakout instances read from the scenario scene,
 * then the default instance. Server joining polls the cloud and exposes a waiting flag that other
 * code can read while allocation is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;
using Syvelio.Multiplayer;
using Syvelio.Cloud;
using Syvelio.Cloud.Utilities;
using Syvelio.Foundation;
using Syvelio.Lobby.ViewModels;
using Syvelio.Scenario;
using Syvelio.Settings.App;
using Syvelio.Utilities;

namespace Syvelio.Session;

/// <summary>
/// Holds no per-session state except the waiting flag; every other method works only from its
/// arguments and the injected services.
/// </summary>
public class SessionService : ISessionService
{
	private readonly ICloudClient _cloudClient;
	private readonly ICloudSettings _cloudSettings;
	private readonly IPlatformInfo _platformInfo;
	private readonly ILocalPlayerInfoService _localPlayerInfoService;
	private readonly IGameServerSdkService _gameServerSdk;
	/// <summary>
	/// Passed in by the constructor and handed back unchanged through JoinableScenarios; nothing in
	/// this class reads it.
	/// </summary>
	private readonly IReadOnlyList<ScenarioInfo> _joinableScenarios;

	public SessionService(
		ICloudClient cloudClient,
		ICloudSettings cloudSettings,
		IPlatformInfo platformInfo,
		ILocalPlayerInfoService localPlayerInfoService,
		IGameServerSdkService gameServerSdk,
		IReadOnlyList<ScenarioInfo> joinableScenarios)
	{
		// Dependencies are stored without null checks, so a null argument only fails later, when
		// the first call uses it.
		_cloudClient = cloudClient;
		_cloudSettings = cloudSettings;
		_platformInfo = platformInfo;
		_localPlayerInfoService = localPlayerInfoService;
		_gameServerSdk = gameServerSdk;
		_joinableScenarios = joinableScenarios;
	}

	public IReadOnlyList<ScenarioInfo> JoinableScenarios => _joinableScenarios;

	public async Task<RoomInstanceResponse> GetDefaultRoomInstance(
		string roomContainerId,
		CancellationToken cancellationToken = default)
	{
		// Fetches every instance in the container, because the default one is found by filtering
		// the returned list rather than by a dedicated query.
		var getByRoomContainerResponse = await _cloudClient.RoomInstances.GetByRoomContainerId(roomContainerId, -1, cancellationToken);
		// Failures are checked in order: a failed response with a cloud error code, then any other
		// failed response, then a missing payload.
		if (getByRoomContainerResponse is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(getByRoomContainerResponse.CloudErrorCode,
				getByRoomContainerResponse.ErrorMessage ?? $"Failed to fetch room instances for room container id: {roomContainerId}");
		}

		if (getByRoomContainerResponse is { Succeeded: false })
		{
			throw new Exception(getByRoomContainerResponse.ErrorMessage ?? $"Failed to fetch room instances for room container id: {roomContainerId}");
		}

		if (getByRoomContainerResponse is { Data: null })
		{
			throw new Exception("Unexpected response");
		}

		// A container with instances but none flagged default throws here rather than returning
		// null.
		if (!getByRoomContainerResponse.Data.Items.Any(ri => ri.IsDefault))
		{
			throw new Exception("Room container has no default room instance");
		}

		// If several instances are flagged default, the first in the order returned by the cloud
		// wins.
		return getByRoomContainerResponse.Data.Items.First(ri => ri.IsDefault);
	}

	public async Task<List<RoomInstanceResponse>> GetRoomInstancesInSession(string roomContainerId,
		CancellationToken cancellationToken)
	{
		var response = await _cloudClient.RoomInstances.GetByRoomContainerId(roomContainerId, -1, cancellationToken);

		if (response is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(response.CloudErrorCode,
				response.ErrorMessage ?? "Failed to fetch room instances for the session");
		}

		if (response is { Succeeded: false })
		{
			throw new Exception(response.ErrorMessage ?? "Failed to fetch room instances for the session");
		}

		// Unlike GetDefaultRoomInstance, a null item list is also rejected, so the caller always
		// gets a non-null list, possibly empty.
		if (response is { Data: null } or { Data.Items: null })
		{
			throw new Exception("Unexpected response");
		}

		return response.Data.Items;
	}

	public async Task<RoomInstanceResponse> CreateBreakoutRoomInstanceInSession(
		string roomContainerId,
		string scenarioId,
		string roomName,
		string sceneUid,
		CancellationToken cancellationToken)
	{
		// IsDefault is false so this instance never competes with the session's default instance
		// in GetDefaultRoomInstance or in the workspace cards.
		var request = new CreateRoomInstanceRequest(roomContainerId, scenarioId, sceneUid, roomName)
		{
			IsDefault = false
		};

		var response = await _cloudClient.RoomInstances.Create(request, cancellationToken);

		// Throws on failure or null Data, so the returned value is non-null whenever the cloud
		// client returned a response.
		HandleCloudApiResponse(response, "Failed to create room instance");
		return response.Data;
	}

	public async Task<RoomContainerResponse> GetRoomContainerByPin(
		string roomPin,
		CancellationToken cancellationToken = default)
	{
		// Loads the whole container list and searches it locally, since lookup is by pin rather
		// than by id.
		var getListResponse = await _cloudClient.RoomContainers.GetPage(-1, null, cancellationToken);

		if (getListResponse is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(getListResponse.CloudErrorCode,
				getListResponse.ErrorMessage ?? "Failed to fetch rooms");
		}

		if (getListResponse is { Succeeded: false })
		{
			throw new Exception(getListResponse.ErrorMessage ?? "Failed to fetch rooms");
		}

		if (getListResponse is { Data: null })
		{
			throw new Exception("Unexpected response");
		}

		// The pin match is exact string equality; if two containers share a pin, the first one in
		// the list is returned.
		if (getListResponse.Data.Items.All(rc => rc.RoomPin != roomPin))
		{
			throw new Exception($"Cannot find room with ID: {roomPin}");
		}

		return getListResponse.Data.Items.First(rc => rc.RoomPin == roomPin);
	}

	/// <summary>
	/// Will attempt to join or allocate a hosted room server.
	/// You can cancel this API at any point to abort the operation.
	/// </summary>
	/// <returns>
	/// The IP and ports of the allocated room instance.
	/// </returns>
	public async Task<RoomServerResponse> JoinHostedRoomServer(string roomInstanceId,
		CancellationToken cancellationToken = default)
	{
		// The try/finally guarantees the waiting flag is cleared on success, on any thrown error
		// and on cancellation.
		try
		{
			// A first status check decides whether a server item must be registered before the
			// host is polled.
			var statusResponse = await GetRoomServerStatus(roomInstanceId, cancellationToken);
			// If the server is not there or is stopping, add a new server item and keep trying to allocate it
			if (statusResponse.Status is RoomServerStatus.Unknown or RoomServerStatus.Stopping)
			{
				// Random delay helps spread out requests. This will not count towards the wait-for-server.
				await Task.Delay(Random.Shared.Next(0, 1000), cancellationToken);
				// Registers a server item for the instance so that the allocation step in the loop
				// below has something to allocate.
				await AddRoomServerItem(roomInstanceId, cancellationToken);
			}

			// Polling rule: each pass throws on Error, triggers allocation on Unknown or Stopping,
			// then re-reads the host and waits one second, and it ends only when the status is
			// Running.
			var getHostResponse = await GetRoomServerHost(roomInstanceId, cancellationToken);
			while (getHostResponse.Status != RoomServerStatus.Running)
			{
				if (getHostResponse.Status == RoomServerStatus.Error)
				{
					throw new Exception("Got room server status Error while allocating");
				}
				
				// If the server is not there or is stopping, add a new server item and keep trying to allocate it
				if (getHostResponse.Status is RoomServerStatus.Unknown or RoomServerStatus.Stopping)
				{
					// Set only once allocation is actually needed, so IsWaitingForServerToBeReady
					// stays false when the server was already running.
					_waitingForServerToBeReady = true;
					await AllocateServer(roomInstanceId, cancellationToken);
				}

				getHostResponse = await GetRoomServerHost(roomInstanceId, cancellationToken);
				// The delay comes after the re-read, so a server that turns Running on that read
				// is returned without waiting.
				await Task.Delay(1000, cancellationToken);
			}

			if (getHostResponse.Status != RoomServerStatus.Running)
			{
				throw new Exception($"Expected the room server's status to be " +
				                    $"{RoomServerStatus.Running}, but it was {getHostResponse.Status}.");
			}

			// A Running server must also report an address; an empty port list matches the []
			// pattern and throws.
			if (getHostResponse.Ip == null || getHostResponse.Ports is [])
			{
				throw new Exception("Room server ip or port is not set.");
			}

			return getHostResponse;
		}
		finally
		{
			// The flag is one field for the whole service, so with overlapping joins the first
			// call to finish clears it for all of them.
			_waitingForServerToBeReady = false;
		}
	}

	private async Task<RoomServerResponse> GetRoomServerStatus(string roomInstanceId,
		CancellationToken cancellationToken = default)
	{
		var response = await _cloudClient.RoomServers.GetRoomServerStatus(
			new GetRoomServerStatusRequest
			{
				RoomInstanceId = roomInstanceId
			},
			cancellationToken);

		HandleCloudApiResponse(response, "Failed to get room server status");
		return response.Data;
	}

	private async Task AddRoomServerItem(string roomInstanceId, CancellationToken cancellationToken = default)
	{
		// The hosting configuration comes from the game server SDK service and is sent as
		// whichever concrete type it is.
		var hostingConfiguration = _gameServerSdk.GetHostingConfiguration();

		// Each 'as' cast yields null unless the configuration has that exact type, so at most one
		// of the two configuration properties is filled and neither is filled for any other type.
		var response = await _cloudClient.RoomServers.AddRoomServerItem(
			new AddRoomServerItemRequest
			{
				RoomInstanceId = roomInstanceId,
				PlayFabHostingConfiguration = hostingConfiguration as PlayFabHostingConfiguration,
#pragma warning disable CS0618 // Type or member is obsolete
				AgonesHostingConfiguration = hostingConfiguration as AgonesHostingConfiguration,
#pragma warning restore CS0618 // Type or member is obsolete
			},
			cancellationToken);

		HandleCloudApiResponse(response, "Failed to add room server item");
	}

	private async Task<RoomServerResponse> GetRoomServerHost(string roomInstanceId,
		CancellationToken cancellationToken = default)
	{
		var response = await _cloudClient.RoomServers.GetRoomServerHost(
			new GetRoomServerHostRequest
			{
				RoomInstanceId = roomInstanceId
			},
			cancellationToken);

		HandleCloudApiResponse(response, "Failed to get room server host");
		return response.Data;
	}

	private async Task AllocateServer(string roomInstanceId, CancellationToken cancellationToken = default)
	{
		var response = await _cloudClient.RoomServers.AllocateRoomServer(
			new AllocateRoomServerRequest
			{
				RoomInstanceId = roomInstanceId
			},
			cancellationToken);

		HandleCloudApiResponse(response, "Failed to allocate room server");
	}

	/// <summary>
	/// Written only by JoinHostedRoomServer and read through IsWaitingForServerToBeReady.
	/// </summary>
	private bool _waitingForServerToBeReady;

	public bool IsWaitingForServerToBeReady()
	{
		return _waitingForServerToBeReady;
	}

	public async Task<RoomContainerResponse> GetRoomContainerById(string roomContainerId)
	{
		// No cancellation token is passed, and only a null payload is treated as an error; the
		// Succeeded flag is not checked here.
		var roomContainerResponse = await _cloudClient.RoomContainers.GetById(roomContainerId, default);
		return roomContainerResponse.Data ?? throw new InvalidOperationException();
	}
	
	public async Task<RoomInstanceResponse> GetRoomInstanceById(string roomInstanceId,
		CancellationToken cancellationToken)
	{
		var roomInstanceResponse = await _cloudClient.RoomInstances.GetById(roomInstanceId, cancellationToken);
		// Same contract as GetRoomContainerById: a null payload throws InvalidOperationException,
		// with no separate failure check.
		return roomInstanceResponse.Data ?? throw new InvalidOperationException();
	}

	public async Task<ScenarioResponse?> GetScenario(RoomInstanceResponse roomInstance,
		CancellationToken cancellationToken = default)
	{
		// Checked before any network call, so an instance without a scenario id fails immediately.
		if (roomInstance.ScenarioId == null)
		{
			throw new ArgumentException("Cannot get scenario for room container. Room container's scenario ID is null");
		}

		var getScenarioResponse = await _cloudClient.Scenarios.GetById(roomInstance.ScenarioId, cancellationToken);
		if (getScenarioResponse is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(getScenarioResponse.CloudErrorCode,
				getScenarioResponse.ErrorMessage ??
				$"Failed to fetch scenario for room instance id: {roomInstance.ScenarioId}");
		}

		if (getScenarioResponse is { Succeeded: false })
		{
			throw new Exception(getScenarioResponse.ErrorMessage ??
			                    $"Failed to fetch scenario for room instance id: {roomInstance.ScenarioId}");
		}

		// Because a null payload throws, a returned scenario is never null even though the
		// signature allows it.
		if (getScenarioResponse is { Data: null })
		{
			throw new Exception("Unexpected response");
		}

		return getScenarioResponse.Data;
	}

	public ScenarioVersion GetScenarioVersion(RoomInstanceResponse roomInstance, ScenarioResponse scenario)
	{
		if (!roomInstance.ScenarioVersion.HasValue)
		{
			throw new ArgumentException("The room instance has no scenario version");
		}

		// Picks the scenario version whose number equals the instance's pinned version; with
		// duplicates the first wins, and with no match an ArgumentException is thrown.
		return scenario.Versions.FirstOrDefault(v => v.Version == roomInstance.ScenarioVersion) ??
		       throw new ArgumentException("The scenario has no versions matching the one declared in the room instance");
	}

	public async Task<List<RoomContainerResponse>> GetAllValidSessions(CancellationToken cancellationToken)
	{
		var roomContainersResponse = await _cloudClient.RoomContainers.GetPage(-1, null, cancellationToken);
		// The call is expected to reject a failed or empty response, because Data.Items is read
		// without further checks.
		roomContainersResponse.ThrowOnInvalidResponse("Failed to get room containers");

		// Filter returned list based on the app version
		return roomContainersResponse.Data.Items.Where(IsCompatibleWithApp).ToList();
	}

	public async Task<List<ScenarioResponse>> GetCompatibleScenarios(CancellationToken cancellationToken)
	{
		var getScenariosResponse = await _cloudClient.Scenarios.GetPage(-1, null, cancellationToken);
		if (getScenariosResponse is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(getScenariosResponse.CloudErrorCode,
				$"Failed to populate scenario list: {getScenariosResponse.ErrorMessage}");
		}

		if (getScenariosResponse is { Succeeded: false })
		{
			throw new Exception($"Failed to populate scenario list: {getScenariosResponse.ErrorMessage}");
		}

		if (getScenariosResponse is { Data: null })
		{
			throw new Exception("Failed to populate scenario list. Unexpected response");
		}

		// Filter returned list based on app version and cloud tag
		var scenarios = getScenariosResponse.Data.Items.Where(s =>
			SharedTagUtils.IsValidForThisApp(_cloudSettings, s) && s.Versions.Any(IsScenarioVersionCompatible));

		return scenarios.ToList();
	}

	public async Task<RoomContainerResponse> CreateSessionWithDefaultInstance(
		string name,
		ScenarioResponse scenario,
		string language,
		CancellationToken cancellationToken)
	{
		// Get the latest scenario version (highest version number) thats compatible with the app
		var latestCompatibleScenarioVersion = ScenarioUtils.GetNewestCompatibleVersion(scenario.Versions, _platformInfo.AppVersion);

		if (latestCompatibleScenarioVersion.SceneUid == null)
		{
			throw new ArgumentException("The latest compatible scenario version has no associated sceneUid (unityMapId in JSON)");
		}
		
		// A known local player name is required, because it becomes the container's CreatedByName.
		if (_localPlayerInfoService.TryGetName(out var playerName))
		{
			var createRoomContainerRequest = CreateValidatedRoomContainerRequest(
				name,
				playerName,
				scenario,
				_cloudSettings.EngineProjectId,
				_platformInfo.AppVersion,
				language);

			var roomContainerResponse = await _cloudClient.RoomContainers.Create(createRoomContainerRequest, cancellationToken);
			
			// Cancellation is checked after each awaited cloud call, so a cancel that arrives
			// after the call completes still stops the next step.
			cancellationToken.ThrowIfCancellationRequested();
			
			if (roomContainerResponse is { Succeeded: false, CloudErrorCode: not null })
			{
				throw new CloudErrorCodeException(roomContainerResponse.CloudErrorCode,
					$"Failed to create room container: {roomContainerResponse.ErrorMessage}");
			}

			if (roomContainerResponse is { Succeeded: false })
			{
				throw new Exception($"Failed to create room container: {roomContainerResponse.ErrorMessage}");
			}

			if (roomContainerResponse is { Data: null })
			{
				throw new Exception("Failed to create room container: Unexpected response");
			}

			// The default instance request is built now but sent only after the breakout rooms
			// exist.
			var defaultRoomInstanceRequest = new CreateRoomInstanceRequest(roomContainerResponse.Data.Id, scenario.Id,
					latestCompatibleScenarioVersion.SceneUid, "Default")
				{
					IsDefault = true,
					ScenarioVersion = latestCompatibleScenarioVersion.Version
				};

			// Breakout rooms are read from the default scenario scene and created under the new
			// container before the default instance.
			await CreateBreakoutRoomsIfNeeded(roomContainerResponse.Data.Id, latestCompatibleScenarioVersion.SceneUid,
				scenario.Id,
				cancellationToken);
			
			cancellationToken.ThrowIfCancellationRequested();
			
			var roomInstanceResponse =
				await _cloudClient.RoomInstances.Create(defaultRoomInstanceRequest, cancellationToken);
			
			cancellationToken.ThrowIfCancellationRequested();
			
			if (roomInstanceResponse is { Succeeded: false, CloudErrorCode: not null })
			{
				throw new CloudErrorCodeException(roomInstanceResponse.CloudErrorCode,
					$"Failed to create room instance: {roomInstanceResponse.ErrorMessage}");
			}

			if (roomInstanceResponse is { Succeeded: false })
			{
				throw new Exception($"Failed to create room instance: {roomInstanceResponse.ErrorMessage}");
			}

			if (roomInstanceResponse is { Data: null })
			{
				throw new Exception("Failed to create room instance: Unexpected response");
			}

			// The container is returned, not the created instance; callers locate the default
			// instance later through GetDefaultRoomInstance.
			return roomContainerResponse.Data;
		}
		else
		{
			// The player name should be saved at this point, so something is wrong if we get to this.
			throw new InvalidOperationException(
				"Tried to create a room container, but the local player name is not known yet.");
		}
	}

	/// <summary>
	/// Reads the breakout room declarations from the packed default scene and creates one
	/// non-default instance for each.
	/// </summary>
	private async Task CreateBreakoutRoomsIfNeeded(
		string roomContainerId,
		string defaultScenarioSceneUid,
		string scenarioId,
		CancellationToken cancellationToken
	)
	{
		// Starts a background load through Godot's ResourceLoader; any result other than Error.Ok
		// aborts before waiting.
		if (ResourceLoader.LoadThreadedRequest(defaultScenarioSceneUid) != Error.Ok)
		{
			throw new Exception(
				$"Failed to load default scenario scene {defaultScenarioSceneUid} when looking up breakout room declarations"
			);
		}

		// Wait until the scenario has been loaded on a non-main thread.
		await AsyncUtils.WaitUntil(
			() => ResourceLoader.LoadThreadedGetStatus(defaultScenarioSceneUid) !=
			      ResourceLoader.ThreadLoadStatus.InProgress,
			millisecondsFrequency: 100,
			cancellationToken: cancellationToken
		);

		// The loaded resource is cast to PackedScene so ScenarioScene can peek at its breakout
		// declarations.
		var breakoutRoomDeclarations = ScenarioScene.PeekBreakoutRooms((PackedScene)ResourceLoader.LoadThreadedGet(defaultScenarioSceneUid));

		// A null or empty declaration list means the scenario has no breakout rooms and nothing is
		// created.
		if (breakoutRoomDeclarations == null || breakoutRoomDeclarations.Count == 0)
		{
			return;
		}

		// Each declaration is a name and scene uid pair; instances are created one at a time, in
		// declaration order.
		foreach (var (breakoutRoomName, breakoutRoomSceneUid) in breakoutRoomDeclarations)
		{
			await CreateBreakoutRoomInstanceInSession(
				roomContainerId,
				scenarioId,
				breakoutRoomName,
				breakoutRoomSceneUid,
				cancellationToken
			);
			
			cancellationToken.ThrowIfCancellationRequested();
		}
	}

	/// <summary>
	/// Builds the container request for CreateSessionWithDefaultInstance and tags it with the
	/// project id and language.
	/// </summary>
	public CreateRoomContainerRequest CreateValidatedRoomContainerRequest(string sessionName, string createdByName,
		ScenarioResponse scenario, string projectId, string appVersion, string sessionLanguage)
	{
		// Null or empty values are rejected for name, creator, project id and app version only;
		// the language is not checked and goes into the tags as given.
		if (string.IsNullOrEmpty(sessionName) || string.IsNullOrEmpty(createdByName) || string.IsNullOrEmpty(projectId) ||
		    string.IsNullOrEmpty(appVersion))
		{
			throw new ArgumentException("One or more string arguments are empty");
		}

		var request = new CreateRoomContainerRequest(sessionName, appVersion)
		{
			CreatedByName = createdByName,
			ScenarioIds = [scenario.Id],
			Tags = new Dictionary<string, string>
			{
				{ "syvelioEngineProjectId", projectId },
				{ "language", sessionLanguage }
			}
		};
	
		return request;
	}

	public async Task DeleteSession(string roomContainerId, CancellationToken cancellationToken)
	{
		var response = await _cloudClient.RoomContainers.Delete(roomContainerId, cancellationToken);
		if (response is { Succeeded: false, CloudErrorCode: not null })
		{
			throw new CloudErrorCodeException(response.CloudErrorCode,
				$"Could not delete session: {response.ErrorMessage}");
		}

		// A null response also matches this pattern, so it is treated as a successful delete.
		if (response is not { Succeeded: false })
		{
			return;
		}

		var message = response.ErrorMessage;
		if (message != null)
		{
			throw new Exception($"Could not delete session: {message}");
		}

		// Reached only for a failed response with neither a cloud error code nor an error message.
		throw new Exception("Could not delete session: Request failed with unknown reason.");
	}

	public async Task<List<WorkspaceCardViewModel>> GetWorkspaceCardsData(CancellationToken cancellationToken)
	{
		// All four fetches start before any await, so they run concurrently and are joined by
		// Task.WhenAll.
		var roomContainerTask = GetAllValidSessions(cancellationToken);
		var roomInstancesTask = _cloudClient.RoomInstances.GetPage(-1, null, cancellationToken);
		var roomServersTask = _cloudClient.RoomServers.GetPage(-1, null, cancellationToken);
		var scenariosTask = _cloudClient.Scenarios.GetPage(-1, null, cancellationToken);

		await Task.WhenAll(roomContainerTask, roomInstancesTask, roomServersTask, scenariosTask);

		var roomContainersResponse = roomContainerTask.Result;
		var roomInstancesResponse = roomInstancesTask.Result;
		// The container list is already validated and filtered by GetAllValidSessions; the other
		// three responses are checked here.
		roomInstancesResponse.ThrowOnInvalidResponse("Failed to get room instances");
		var roomServersResponse = roomServersTask.Result;
		roomServersResponse.ThrowOnInvalidResponse("Failed to get room servers");
		var scenariosResponse = scenariosTask.Result;
		scenariosResponse.ThrowOnInvalidResponse("Failed to get scenarios");
		
		List<WorkspaceCardViewModel> cardsToDisplay = [];
		foreach (var roomContainer in roomContainersResponse)
		{
			// Instance ids belonging to the current container, used to sum the active users of all
			// its servers.
			var roomInstanceIds = roomInstancesResponse.Data.Items
				.Where(ri => ri.RoomContainerId == roomContainer.Id)
				.Select(ri => ri.Id);

			// The card's user count adds up the active users on every server of the container,
			// breakout instances included; for example, servers with 3 and 2 users give 5.
			var roomServerUserCounts = roomServersResponse.Data.Items
				.Where(rs => roomInstanceIds.Contains(rs.RoomInstanceId))
				.Sum(rs => rs.ActiveUserCount);

			// The scenario name comes from the default instance only; with no default instance or
			// no matching scenario the card shows "?".
			var roomInstance = roomInstancesResponse.Data.Items
				.FirstOrDefault(ri => ri.RoomContainerId == roomContainer.Id && ri.IsDefault);

			var scenario = scenariosResponse.Data.Items
				.FirstOrDefault(sr => sr.Id == roomInstance?.ScenarioId);

			var scenarioName = "?";
			if (scenario != null)
			{
				scenarioName = scenario.ScenarioName;	
			}

			// Containers created without a language tag show as "en".
			var language = roomContainer.Tags.GetValueOrDefault("language", "en");
			cardsToDisplay.Add(new WorkspaceCardViewModel(roomContainer.RoomName, roomServerUserCounts,
				roomContainer.CreatedAt, scenarioName, roomContainer.CreatedByName ?? string.Empty,
				roomContainer.RoomPin, roomContainer.Id, language));
		}

		return cardsToDisplay;
	}

	/// <summary>
	/// Only the app version is compared here; tag checks are done by the caller in
	/// GetCompatibleScenarios.
	/// </summary>
	private bool IsScenarioVersionCompatible(ScenarioVersion scenarioVersion)
	{
		if (scenarioVersion.AppVersion == null)
		{
			return false;
		}

		var compareResult = VersionUtils.Compare(_platformInfo.AppVersion, scenarioVersion.AppVersion);

		// A scenario version is usable when the running app version compares Equal or Less
		// against the version's AppVersion. A version whose AppVersion is null is never usable.
		return compareResult is VersionUtils.ComparisonResult.Equal or VersionUtils.ComparisonResult.Less;
	}

	private bool IsCompatibleWithApp(RoomContainerResponse roomContainer)
	{
		// Unlike scenario versions, a container must carry exactly the running app version string;
		// any difference excludes it.
		return SharedTagUtils.IsValidForThisApp(_cloudSettings, roomContainer) && roomContainer.AppVersion == _platformInfo.AppVersion;
	}

	/// <summary>
	/// Shared response check for the room instance and room server calls; a null response returns
	/// without throwing.
	/// </summary>
	private static void HandleCloudApiResponse<T>(CloudApiClientResponse<T>? response, string mainErrorMessage)
	{
		if (response == null)
		{
			return;
		}

		if (!response.Succeeded)
		{
			var errorCode = response.CloudErrorCode;

			// The cloud's own message is preferred, with the caller's message as fallback.
			var specificErrorMessage = response.ErrorMessage ?? mainErrorMessage;

			if (errorCode != null)
			{
				// With an error code, the exception carries only the specific message, not the
				// main one.
				throw new CloudErrorCodeException(errorCode, specificErrorMessage);
			}

			// Without an error code, the main message is prefixed; when the cloud gave no message
			// the text repeats, e.g. "Failed to allocate room server: Failed to allocate room
			// server".
			throw new Exception($"{mainErrorMessage}: {specificErrorMessage}");
		}

		// A successful response with no payload is still an error, so callers can return Data
		// without checking it.
		if (response.Data == null)
		{
			throw new Exception("Unexpected response. Data is null.");
		}
	}
}
