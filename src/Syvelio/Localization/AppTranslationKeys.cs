/*
 * Declares a static class of string constants, each holding an upper-case, underscore-separated
 * key, so code names a key through its constant and the literal is written only once. The class
 * has no state and no methods. Every member is a compile-time const, so C# copies each value into
 * every assembly that uses it at build time. A changed value therefore only reaches callers once
 * they are rebuilt, and the value, not the member name, is the text other code receives.
 */
namespace Syvelio.Localization;

/// <summary>
/// Members are grouped loosely by value prefix, such as LABEL_, TOOLTIP_, LOBBY_, MENU_ and
/// CLIPBOARD_; some groups have a short section comment and others are separated only by blank
/// lines.
/// </summary>
public static class AppTranslationKeys
{
    public const string LabelOk = "LABEL_OK";
    public const string LabelCancel = "LABEL_CANCEL";
    public const string LabelNext = "LABEL_NEXT";
    public const string LabelSave = "LABEL_SAVE";
    public const string LabelContinue = "LABEL_CONTINUE";
    public const string LabelRestart = "LABEL_RESTART";
    public const string LabelRetry = "LABEL_RETRY";
    public const string LabelWait = "LABEL_WAIT";
    public const string LabelLoading = "LABEL_LOADING";
    /// <summary>
    /// The value is shortened to LABEL_LANG, so searching for LABEL_LANGUAGE finds nothing;
    /// LABEL_SELECT_LANG below is shortened the same way.
    /// </summary>
    public const string LabelLanguage = "LABEL_LANG";
    public const string LabelSelectLanguage = "LABEL_SELECT_LANG";
    public const string LabelUsername = "LABEL_USERNAME";
    public const string LabelRejoin = "LABEL_REJOIN";
    /// <summary>
    /// The value runs BACK, TO and LOBBY together with no underscores between them.
    /// </summary>
    public const string LabelBackToLobby = "LABEL_BACKTOLOBBY";
    public const string LabelAwaiting = "LABEL_AWAITING";
    public const string LabelAccepted = "LABEL_ACCEPTED";
    public const string LabelDeclined = "LABEL_DECLINED";
    public const string LabelSecondsLeft = "LABEL_SECONDS_LEFT";
    public const string LabelSummon = "LABEL_SUMMON";
    
    // Tooltip keys
    public const string TooltipSettings = "TOOLTIP_SETTINGS";
    public const string TooltipLogout = "TOOLTIP_LOGOUT";
    public const string TooltipReload = "TOOLTIP_RELOAD";
    /// <summary>
    /// PINCODE is written as one word here, the same as in LOBBY_PINCODE further down.
    /// </summary>
    public const string TooltipPinCode = "TOOLTIP_PINCODE";
    public const string TooltipQuit = "TOOLTIP_QUIT";
    
    // Interaction tooltip keys
    public const string InteractableTooltipPressQToCarryBySide = "INTERACTABLE_TOOLTIP_PRESS_Q_TO_CARRY_BY_SIDE";
    /// <summary>
    /// Each INTERACTABLE_TOOLTIP_ value spells out its whole member name in upper snake case, so
    /// these are the longest keys in the class.
    /// </summary>
    public const string InteractableTooltipPressQToPlaceInWorld = "INTERACTABLE_TOOLTIP_PRESS_Q_TO_PLACE_IN_WORLD";
    public const string InteractableTooltipPressPrimaryToPlace = "INTERACTABLE_TOOLTIP_PRESS_PRIMARY_TO_PLACE";
    public const string InteractableTooltipPressOrHoldPrimaryToMove = "INTERACTABLE_TOOLTIP_PRESS_OR_HOLD_PRIMARY_TO_MOVE";
    public const string InteractableTooltipPressPrimaryToGrab = "INTERACTABLE_TOOLTIP_PRESS_PRIMARY_TO_GRAB";
    public const string InteractableTooltipHoldPrimaryToRescale = "INTERACTABLE_TOOLTIP_HOLD_PRIMARY_TO_RESCALE";
    
    // Quit dialog keys
    public const string QuitAppTitle = "QUIT_APP_TITLE";
    public const string QuitAppMessage = "QUIT_APP_MESSAGE";
    
    /// <summary>
    /// The LOGIN_ group starts here without a section comment; LOGIN_DESCRIPTION_1 to _4 differ
    /// only in their trailing digit.
    /// </summary>
    public const string LoginTitle = "LOGIN_TITLE";
    public const string LoginButton = "LOGIN_BUTTON";
    public const string LoginDescription1 = "LOGIN_DESCRIPTION_1";
    public const string LoginDescription2 = "LOGIN_DESCRIPTION_2";
    public const string LoginDescription3 = "LOGIN_DESCRIPTION_3";
    public const string LoginDescription4 = "LOGIN_DESCRIPTION_4";
    
    public const string LobbyPinCode = "LOBBY_PINCODE";
    public const string LobbyLoadingScene = "LOBBY_LOADING_SCENE";
    public const string LobbyLoadingServer = "LOBBY_LOADING_SERVER";
    public const string LobbyLoadingAuthenticating = "LOBBY_LOADING_AUTHENTICATING";
    public const string LobbyLoadingSetupEnvironment = "LOBBY_LOADING_SETUP_ENVIRONMENT";
    public const string LobbyLoadingPopulateEnvironment = "LOBBY_LOADING_POPULATE_ENVIRONMENT";
    public const string LobbyLoadingFinalizing = "LOBBY_LOADING_FINALIZING";
    /// <summary>
    /// Every numbered run in this class counts from 1 with no gaps, for example LOBBY_LOGOUT_1 and
    /// _2, or LOBBY_SESSION_1 to _4 below.
    /// </summary>
    public const string LobbyLogout1 = "LOBBY_LOGOUT_1";
    public const string LobbyLogout2 = "LOBBY_LOGOUT_2";
    public const string LobbySessionAdd = "LOBBY_SESSION_ADD";
    public const string LobbySession1 = "LOBBY_SESSION_1";
    public const string LobbySession2 = "LOBBY_SESSION_2";
    public const string LobbySession3 = "LOBBY_SESSION_3";
    public const string LobbySession4 = "LOBBY_SESSION_4";
    
    /// <summary>
    /// LOBBY_SESSION_CREATE_1 to _7 is the longest numbered run; this class builds no key from a
    /// counter, so an eighth entry needs its own constant.
    /// </summary>
    public const string LobbySessionCreate1 = "LOBBY_SESSION_CREATE_1";
    public const string LobbySessionCreate2 = "LOBBY_SESSION_CREATE_2";
    public const string LobbySessionCreate3 = "LOBBY_SESSION_CREATE_3";
    public const string LobbySessionCreate4 = "LOBBY_SESSION_CREATE_4";
    public const string LobbySessionCreate5 = "LOBBY_SESSION_CREATE_5";
    public const string LobbySessionCreate6 = "LOBBY_SESSION_CREATE_6";
    public const string LobbySessionCreate7 = "LOBBY_SESSION_CREATE_7";
    
    public const string LobbyUnregisterDevice1 = "LOBBY_UNREGISTER_DEVICE_1";
    public const string LobbyUnregisterDevice2 = "LOBBY_UNREGISTER_DEVICE_2";
    
    /// <summary>
    /// MUTE and UNMUTE are separate keys rather than one shared text.
    /// </summary>
    public const string MenuMute = "MENU_MUTE";
    public const string MenuUnmute = "MENU_UNMUTE";
    public const string MenuReturn = "MENU_RETURN";
    public const string MenuLaser = "MENU_LASER";
    public const string MenuExit = "MENU_EXIT";
    public const string MenuVrPassthroughToggle = "MENU_VR_PASSTHROUGH_TOGGLE";
    public const string MenuReturnPopup = "MENU_RETURN_POPUP";
    public const string MenuExitPopup = "MENU_EXIT_POPUP";
    
    // Clipboard tabs
    public const string ClipboardTab1 = "CLIPBOARD_TAB_1";
    /// <summary>
    /// The tab keys follow the same 1-based numbering, from CLIPBOARD_TAB_1 to _3.
    /// </summary>
    public const string ClipboardTab2 = "CLIPBOARD_TAB_2";
    public const string ClipboardTab3 = "CLIPBOARD_TAB_3";
    
    public const string ClipboardInventory1 = "CLIPBOARD_INVENTORY_1";
    public const string ClipboardInventory2 = "CLIPBOARD_INVENTORY_2";
    public const string ClipboardInventory3 = "CLIPBOARD_INVENTORY_3";
    public const string ClipboardInventory4 = "CLIPBOARD_INVENTORY_4";
    public const string ClipboardInventory5 = "CLIPBOARD_INVENTORY_5";
    public const string ClipboardInventory6 = "CLIPBOARD_INVENTORY_6";
    
    /// <summary>
    /// This group mixes ERROR, SESSION_ENDED_, FAILED_, WEB_REQUEST_ and other keys with no shared
    /// prefix, so searching for one prefix does not find the whole group.
    /// </summary>
    public const string Error = "ERROR";
    public const string ErrorRejoin = "ERROR_REJOIN";
    public const string ErrorRejoinTryAgain = "ERROR_REJOIN_TRY_AGAIN";
    public const string UnexpectedError = "UNEXPECTED_ERROR";
    public const string SessionEndedUnknownReason = "SESSION_ENDED_UNKNOWN_REASON";
    public const string IncompatibleSession = "INCOMPATIBLE_SESSION";
    public const string SessionEndedIncompatibleServer = "SESSION_ENDED_INCOMPATIBLE_SERVER";
    public const string SessionEndedDisconnected = "SESSION_ENDED_DISCONNECTED";
    public const string SessionEndedConnectionLostGameServer = "SESSION_ENDED_CONNECTION_LOST_GAME_SERVER";
    public const string FailedToConnectServer = "FAILED_TO_CONNECT_SERVER";
     public const string SessionEndedServerDown = "SESSION_ENDED_SERVER_DOWN";
     /// <summary>
     /// The value reads FAILED_INITIALIZATION_MULTIPLAYER_CONNECTION, not
     /// FAILED_TO_INITIALIZE_MULTIPLAYER_CONNECTION as the member name would suggest.
     /// </summary>
     public const string FailedToInitializeMultiplayerConnection = "FAILED_INITIALIZATION_MULTIPLAYER_CONNECTION";
    public const string WebRequestError = "WEB_REQUEST_ERROR";
    public const string WebRequestErrorNotLoggedIn = "WEB_REQUEST_ERROR_NOT_LOGGED_IN";
    public const string NoInternetConnection = "NO_INTERNET_CONNECTION";
    public const string CheckConnectionTryAgain = "CHECK_CONNECTION_TRY_AGAIN";
    public const string UserRoleIssue = "USER_ROLE_ISSUE";
    public const string InsufficientUserRole = "INSUFFICIENT_USER_ROLE";
    public const string AccountError = "ACCOUNT_ERROR";
    public const string EmailNotVerified = "EMAIL_NOT_VERIFIED";
    public const string ServerError = "SERVER_ERROR";
    public const string ServerBusyTryAgain = "SERVER_BUSY_TRY_AGAIN";
    public const string WebRequestErrorContactAdmin = "WEB_REQUEST_ERROR_CONTACT_ADMIN";

    public const string SceneLoadingFailed = "SCENE_LOADING_FAILED";
    public const string SceneLoadingFailedInvalidScene = "SCENE_LOADING_FAILED_INVALID_SCENE";
    /// <summary>
    /// Dialog texts from here on come in HEADER and MESSAGE pairs, as do INSTRUCTOR_MUTE_ALL_ and
    /// USERNAME_CHANGE_IF_LMS_SERVICE_IS_INVALID_ below; TAKING_A_WHILE_ uses TITLE instead of
    /// HEADER.
    /// </summary>
    public const string InstructorSummonAllHeader = "INSTRUCTOR_SUMMON_ALL_HEADER";
    public const string InstructorSummonAllMessage = "INSTRUCTOR_SUMMON_ALL_MESSAGE";
    public const string FallbackToSingleplayer = "FALLBACK_TO_SINGLEPLAYER";
    public const string TakingAWhileTitle = "TAKING_A_WHILE_TITLE";
    public const string TakingAWhileMessage = "TAKING_A_WHILE_MESSAGE";
    /// <summary>
    /// Unlike the other Label members, this value has no LABEL_ prefix; it is just KEEP_WAITING.
    /// </summary>
    public const string LabelKeepWaiting = "KEEP_WAITING";
    public const string InstructorMuteAllHeader = "INSTRUCTOR_MUTE_ALL_HEADER";
    public const string InstructorMuteAllMessage = "INSTRUCTOR_MUTE_ALL_MESSAGE";
     public const string UsernameChangeIfLmsServiceIsInvalidHeader = "USERNAME_CHANGE_IF_LMS_SERVICE_IS_INVALID_HEADER";
     public const string UsernameChangeIfLmsServiceIsInvalidMessage = "USERNAME_CHANGE_IF_LMS_SERVICE_IS_INVALID_MESSAGE";
    
    /// <summary>
    /// The AI_DISCLAIMER_ pair closes the class in the same HEADER and MESSAGE form.
    /// </summary>
    public const string AiDisclaimerHeader = "AI_DISCLAIMER_HEADER";
    public const string AiDisclaimerMessage = "AI_DISCLAIMER_MESSAGE";
}
