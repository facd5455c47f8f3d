/*
 * Builds the app's services in dependency order and registers each in AppServiceLocator as soon as
 * it exists, so services constructed further down can receive it as a constructor argument. The
 * private Register helper hands back what it stored, which lets one line both register a service
 * and keep it in a variable. Cloud settings choose between two game-server SDK services and
 * between two pairs of login and API client. The platform info decides whether error reporting is
 * registered at all. Initialize has to finish before code asks the locator for a service, since
 * AppServiceLocator.Get throws for a type with nothing registered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Godot;
using Syvelio.Analytics;
using Syvelio.Cloud;
using Syvelio.Cloud.Auth;
using Syvelio.Cloud.Networking;
using Syvelio.CrossRoom;
using Syvelio.DocumentViewer;
using Syvelio.ErrorReporting;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Inventory;
using Syvelio.LAN;
using Syvelio.LMS;
using Syvelio.Localization;
using Syvelio.Multiplayer;
using Syvelio.Multiplayer.Agones;
using Syvelio.Multiplayer.PlayFab;
using Syvelio.Player.Common;
using Syvelio.Player.Common.Teleport;
using Syvelio.Player.VR;
using Syvelio.Player.VR.OpenXR;
using Syvelio.Session;
using Syvelio.Settings.App;
using Syvelio.Settings.Player;
using Syvelio.Sounds;
using Syvelio.UI.Clipboard.Common;
using Syvelio.UI.Clipboard.Instructor;
using Syvelio.UI.Clipboard.Map;
using Syvelio.UI.Clipboard.WorkOrders;
using TordaTix;

namespace Syvelio.App;

/// <summary>
/// Builds and registers every service the app gets from AppServiceLocator, on clients and servers
/// alike. Only error reporting depends on the platform: it is registered where there is a local
/// player.
/// </summary>
public static class ServiceLocatorInitializer
{
    /// <summary>
    /// Obfuscates the local player settings file (user://LocalPlayerSettings.cfg); it guards no licence.
    /// </summary>
    private const string LocalPlayerSettingsEncryptionKey = "Syvelio.LocalPlayerSettings";

    /// <summary>
    /// Registrations keep the locator's default of not overwriting, so a second call would build
    /// new instances while the locator goes on returning the first ones.
    /// </summary>
    public static void Initialize(App app, List<ScenarioInfo> joinableScenarios, string appRunId)
    {
        // Settings and platform
        var platformSettings = Register<IPlatformSettings>(new PlatformSettings());
        var cloudSettings = Register<ICloudSettings>(new CloudSettings());
        var platformInfo = Register<IPlatformInfo>(new PlatformInfo());
        var localPlayerSettings = Register<ILocalPlayerSettingsService>(new LocalPlayerSettingsService(LocalPlayerSettingsEncryptionKey));
        // Takes the settings service from the line above, so this order is fixed.
        var localPlayerInfo = Register<ILocalPlayerInfoService>(new LocalPlayerInfoService(localPlayerSettings));
        Register<ILocalizationService>(new LocalizationService(localPlayerSettings));
        var appEvents = Register<IAppEventService>(new AppEventService());
        // The App passed in serves as the loading screen; it is registered here, not built.
        Register<IAppLoadingScreen>(app);

        // Game-server SDK, used on hosted servers and for the hosting configuration of new room servers
        var gameServerSdk = Register<IGameServerSdkService>(cloudSettings.UseLegacyPlayFabHosting
            ? new PlayFabGameServerSdkService(cloudSettings)
            : new AgonesGameServerSdkService(platformInfo));

        // Cloud: the login and the API client of the same login mode
        IHttpClient httpClient = new HttpClientWrapper(new System.Net.Http.HttpClient());
        ICloudAuthentication cloudAuthentication;
        ICloudApiClient cloudApiClient;
        // Each branch builds the login first and gives it to the API client of the same mode, both
        // over the one shared HTTP client; the two variables start unassigned because both
        // branches set both.
        if (cloudSettings.UseDeviceLoginFlow)
        {
            cloudAuthentication = new CloudV2.Auth.CloudAuthentication(platformSettings, cloudSettings, localPlayerSettings, httpClient);
            cloudApiClient = new CloudV2.Networking.CloudApiClient(cloudAuthentication, platformSettings, cloudSettings, localPlayerSettings, httpClient);
        }
        else
        {
            cloudAuthentication = new Cloud.Auth.CloudAuthentication(platformSettings, cloudSettings, localPlayerSettings, httpClient, localPlayerInfo);
            cloudApiClient = new Cloud.Networking.CloudApiClient(cloudAuthentication, platformSettings, cloudSettings, localPlayerSettings, httpClient);
        }

        // T is inferred from the variable's declared type, so either login is stored under
        // ICloudAuthentication rather than under its concrete class.
        Register(cloudAuthentication);
        var cloudClient = Register<ICloudClient>(new CloudClient(cloudSettings, cloudApiClient));

        // Sessions
        Register<ISessionService>(new SessionService(cloudClient, cloudSettings, platformInfo, localPlayerInfo, gameServerSdk, joinableScenarios));
        Register<ILmsService>(new LmsService(cloudSettings, cloudClient));
        Register<ILanService>(new LanService(platformSettings));
        var crossRoomFeatures = Register<ICrossRoomFeaturesService>(new CrossRoomFeaturesService());

        // Sound, voice, XR
        var soundEffects = Register<ISoundEffectService>(new SoundEffectService());
        // The TordaTix service exists only as the microphone service's dependency and is not
        // registered itself.
        Register<IMicrophoneService>(new MicrophoneService(new TordaTixService(), localPlayerInfo));
        Register<IOpenXrInterfaceService>(new OpenXrInterfaceService());

        // Players and UI
        Register<ILocalPlayerService>(new LocalPlayerService());
        Register<IRemotePlayerService>(new RemotePlayerService());
        Register<IVrPassthroughService>(new VrPassthroughService());
        Register<ITeleportService>(new TeleportService(appEvents, app, soundEffects));
        Register<IClipboardService>(new ClipboardService());
        Register<IDocumentViewerService>(new DocumentViewerService());
        Register<IWorkOrderService>(new WorkOrderService());
        Register<IInventoryService>(new InventoryService());
        Register<IInstructorService>(new InstructorService());
        Register<IMapService>(new MapService(crossRoomFeatures));

        // These work through the subscriptions their constructors make; registering keeps them.
        Register<IAnalyticsService>(new AnalyticsService(cloudClient, localPlayerInfo));
        Register<IActivityLogService>(new ActivityLogService(cloudClient, localPlayerInfo));

        // Where this is false no IErrorReportingService exists, so callers must check
        // IsServiceRegistered before calling Get.
        if (platformInfo.HasLocalPlayer)
        {
            Register<IErrorReportingService>(new ErrorReportingService(new ErrorReportingSettings(), platformSettings, platformInfo, appRunId));
        }

        // The OS.GetCmdlineArgs list comes first and AppLaunchContext uses the first occurrence of
        // a flag, so a flag present in both lists takes its values from that first list.
        Register<IAppLaunchContext>(new AppLaunchContext(
            OS.GetCmdlineArgs().Concat(OS.GetCmdlineUserArgs()).ToList(), gameServerSdk));
    }

    /// <summary>
    /// The key is the type argument, not the runtime type of service.
    /// </summary>
    private static T Register<T>(T service)
    {
        AppServiceLocator.Register(service);
        return service;
    }
}
