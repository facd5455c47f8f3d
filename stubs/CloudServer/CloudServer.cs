// Stand-in for the Syvelio cloud API, which cannot be had here. A small ASP.NET Core server on 127.0.0.1
// that answers the routes the Cloud (v1) and CloudV2 clients call, keeping everything posted in memory:
// device enrolment (pending until approved, then ready with a token), devices/me, browser login (OIDC
// device code at oauth/device/code, oauth/token with the device-code grant pending until approved and the
// refresh-token grant; id tokens carry sub, name, exp), tenants, room containers (each given a unique
// 4-digit PIN), room instances, room servers (allocate, status, host; Running a while after allocation),
// scenarios, files, users/profile, check-ins, activity logs, xAPI agent and statements, Moodle display name
// and grade, analytics events. Errors are non-2xx answers with an optional {"bridgeErrorCode": ...} body.
// What a caller creates keeps its tenant (X-Organization-Id, else x-tenant-id, else a device's own organization);
// lists, reads and deletes by id reach only that tenant's items and those with no tenant.
// The program reaches it only through the setting syvelio/cloud/overridden_cloud_url.
// Routes under /stub/ belong to the stand-in alone (what an administrator does on the real portal):
// POST /stub/devices/approve {code,...}, POST /stub/oidc/approve {userCode,name}, POST /stub/{collection}
// (add data: tenants, scenarios, moodleusers, xapiagents, users, files with contentBase64), GET /stub/{collection},
// GET /stub/raw/{fileId}.
// Start: dotnet run --project stubs/CloudServer -- [--port N] [--seed data.json] [--role Instructor]
//        [--server-ip 127.0.0.1] [--game-port 5555] [--cross-room-port 5556] [--server-start-ms 3000]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Syvelio.Stubs.CloudServer;

/// <summary>
/// Keeps posted objects as JsonObject entries in named in-memory lists guarded by one lock, with
/// Add stamping an id and createdAt, and Items and Page handing out deep clones. A middleware
/// resolves the caller through Caller before any route runs, either from an X-Access-Token matched
/// against the devices list or from the claims of a bearer JWT, which creates a users entry the
/// first time it is seen. Outside the enrolment, OAuth and /stub/ paths, a request with no
/// resolvable caller gets 401. Routes scope items with Tenant and InTenant, page them with Page,
/// and derive a room server's status and ports from when allocate was first called, measured
/// against ServerStartMilliseconds. Approve and ApproveLogin, reached through the /stub/ routes or
/// called directly by a host, complete the enrolments and device-code grants that the polling
/// routes report as pending until then.
/// </summary>
public sealed class CloudServerStandIn : IAsyncDisposable
{
    // RoomServerStatus and EnrollmentStatus as the clients number them.
    private const int Queued = 1, Starting = 2, Running = 3, Unknown = 6;
    private const int EnrollPending = 0, EnrollReady = 1, EnrollAlreadyEnrolled = 2;
    private static readonly string[] RoleOrder = { "Unknown", "Trainee", "Instructor", "Administrator", "SharedDataEditor" };

    private readonly object _lock = new();
    private readonly Dictionary<string, List<JsonObject>> _collections = new();
    private readonly Dictionary<string, JsonObject> _pendingEnrolments = new();
    private readonly HashSet<string> _revokedTokens = new();
    private readonly Dictionary<string, byte[]> _fileContents = new();
    private WebApplication? _app;

    public string ServerIp { get; init; } = "127.0.0.1";
    public int GamePort { get; init; } = 5555;
    public int CrossRoomPort { get; init; } = 5556;
    public int ServerStartMilliseconds { get; init; } = 3000;
    /// <summary>Role a user gets in each tenant unless a "users" entry names another.</summary>
    public string DefaultRole { get; init; } = "Instructor";
    public string Url { get; private set; } = "";

    public static async Task Main(string[] args)
    {
        string Arg(string name, string fallback)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        }

        var server = new CloudServerStandIn
        {
            ServerIp = Arg("--server-ip", "127.0.0.1"),
            GamePort = int.Parse(Arg("--game-port", "5555")),
            CrossRoomPort = int.Parse(Arg("--cross-room-port", "5556")),
            ServerStartMilliseconds = int.Parse(Arg("--server-start-ms", "3000")),
            DefaultRole = Arg("--role", "Instructor")
        };
        var seed = Arg("--seed", "");
        if (seed != "")
        {
            foreach (var (collection, items) in JsonNode.Parse(File.ReadAllText(seed))!.AsObject())
                foreach (var item in items!.AsArray()) server.Add(collection, item!.AsObject().DeepClone().AsObject());
        }
        await server.StartAsync(int.Parse(Arg("--port", "0")));
        Console.WriteLine($"Cloud stand-in listening on {server.Url} (set syvelio/cloud/overridden_cloud_url to it)");
        await server._app!.WaitForShutdownAsync();
    }

    public async Task StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        _app = builder.Build();
        MapRoutes(_app);
        await _app.StartAsync();
        Url = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public async ValueTask DisposeAsync()
    {
        if (_app != null) await _app.DisposeAsync();
    }

    /// <summary>Adds an object to a collection, giving it an id and createdAt when it has none.</summary>
    public JsonObject Add(string collection, JsonObject item)
    {
        lock (_lock)
        {
            item["id"] ??= Guid.NewGuid().ToString();
            item["createdAt"] ??= DateTime.UtcNow;
            List(collection).Add(item);
            return item;
        }
    }

    public IReadOnlyList<JsonObject> Items(string collection)
    {
        lock (_lock) return List(collection).Select(i => i.DeepClone().AsObject()).ToList();
    }

    /// <summary>Approves a pending enrolment, as an organization administrator does; false when the code is not pending.</summary>
    public bool Approve(string code, JsonObject? device = null)
    {
        lock (_lock)
        {
            if (!_pendingEnrolments.TryGetValue(code, out var enrolment) || enrolment["accessToken"] != null) return false;
            var tenant = List("tenants").FirstOrDefault();
            device ??= new JsonObject();
            device["deviceId"] = enrolment["deviceId"]?.GetValue<string>();
            device["name"] ??= "Device " + code;
            device["organizationId"] ??= tenant?["id"]?.GetValue<string>() ?? "";
            device["organizationName"] ??= tenant?["displayName"]?.GetValue<string>() ?? "";
            device["playerName"] ??= "";
            device["playerExternalId"] ??= "";
            device["accessToken"] = NewToken();
            Add("devices", device);
            enrolment["accessToken"] = device["accessToken"]!.GetValue<string>();
            return true;
        }
    }

    /// <summary>Approves a pending browser login by its user code, as the user does on the activation page; false when
    /// the code is not pending.</summary>
    public bool ApproveLogin(string userCode, string? name = null)
    {
        lock (_lock)
        {
            if (List("devicecodes").FirstOrDefault(g => Str(g["userCode"]) == userCode && g["refreshToken"] == null) is not { } grant) return false;
            grant["sub"] = "user-" + userCode.ToLowerInvariant();
            grant["name"] = name ?? "User " + userCode;
            grant["refreshToken"] = NewToken();
            return true;
        }
    }

    private List<JsonObject> List(string collection) =>
        _collections.TryGetValue(collection, out var list) ? list : _collections[collection] = new List<JsonObject>();

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    private static IResult Error(int status, string? bridgeErrorCode = null) =>
        Results.Json(new JsonObject { ["bridgeErrorCode"] = bridgeErrorCode }, statusCode: status);

    private static async Task<JsonObject> Body(HttpRequest request) =>
        (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();

    private static string? Str(JsonNode? node) => node is JsonValue v && v.TryGetValue(out string? s) ? s : node?.ToJsonString();

    private void MapRoutes(WebApplication app)
    {
        // Every API route needs a caller: a device token (v2) or a bearer id token (v1).
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? "";
            if (path.StartsWith("/stub/") || path is "/devices/enroll" or "/devices/deviceid" or "/oauth/device/code" or "/oauth/token"
                || Caller(context) != null)
            {
                await next();
                return;
            }
            await Error(401).ExecuteAsync(context);
        });

        // Devices (v2 login)
        app.MapPost("/devices/enroll", async (HttpRequest request) =>
        {
            var body = await Body(request);
            var code = Str(body["code"]) ?? "";
            if (code == "") return Error(400);
            lock (_lock)
            {
                if (!_pendingEnrolments.TryGetValue(code, out var enrolment))
                {
                    _pendingEnrolments[code] = new JsonObject { ["code"] = code, ["deviceId"] = Str(body["deviceId"]) };
                    return Results.Json(new JsonObject { ["status"] = EnrollPending, ["code"] = code });
                }
                if (enrolment["accessToken"] == null)
                    return Results.Json(new JsonObject { ["status"] = EnrollPending, ["code"] = code });
                // The token goes out once; a later poll with the same code learns it was taken.
                if (enrolment["delivered"] != null)
                    return Results.Json(new JsonObject { ["status"] = EnrollAlreadyEnrolled, ["code"] = code });
                enrolment["delivered"] = true;
                return Results.Json(new JsonObject
                    { ["status"] = EnrollReady, ["code"] = code, ["accessToken"] = Str(enrolment["accessToken"]) });
            }
        });
        app.MapPost("/devices/deviceid", async (HttpRequest request) =>
        {
            var deviceId = Str((await Body(request))["deviceId"]);
            lock (_lock)
            {
                var device = List("devices").FirstOrDefault(d => deviceId != null && Str(d["deviceId"]) == deviceId);
                return device == null ? Error(404) : Results.Json(new JsonObject { ["accessToken"] = Str(device["accessToken"]) });
            }
        });
        app.MapGet("/devices/me", (HttpContext context) => Caller(context) is { IsDevice: true } caller
            ? Results.Json(DeviceView(caller.Record)) : Error(403));
        app.MapPost("/devices/me", async (HttpContext context) =>
        {
            if (Caller(context) is not { IsDevice: true } caller) return Error(403);
            var body = await Body(context.Request);
            var name = Str(body["name"]) ?? "";
            var externalId = Str(body["externalId"]) ?? "";
            if (name == "" || externalId == "" || name.Length > 50 || externalId.Length > 50) return Error(400);
            lock (_lock)
            {
                caller.Record["playerName"] = name;
                caller.Record["playerExternalId"] = externalId;
                return Results.Json(DeviceView(caller.Record));
            }
        });
        app.MapDelete("/devices/unregister", (HttpContext context) =>
        {
            if (Caller(context) is not { IsDevice: true } caller) return Error(403);
            lock (_lock) List("devices").Remove(caller.Record);
            return Results.NoContent();
        });

        // Browser login (v1): OAuth errors are 400 with {"error": ...}
        app.MapPost("/oauth/device/code", () =>
        {
            var grant = Add("devicecodes", new JsonObject
            {
                ["deviceCode"] = NewToken(), ["userCode"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).Insert(4, "-"),
                ["expiresAt"] = DateTime.UtcNow.AddMinutes(15)
            });
            return Results.Json(new JsonObject
            {
                ["device_code"] = Str(grant["deviceCode"]), ["user_code"] = Str(grant["userCode"]),
                ["verification_uri"] = $"{Url}/activate", ["expires_in"] = 900, ["interval"] = 5
            });
        });
        app.MapPost("/oauth/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var refresh = form["grant_type"] == "refresh_token";
            lock (_lock)
            {
                var grant = List("devicecodes").FirstOrDefault(g => refresh
                    ? g["refreshToken"] != null && Str(g["refreshToken"]) == form["refresh_token"]
                    : Str(g["deviceCode"]) == form["device_code"]);
                if (grant == null) return OAuthError(refresh ? "invalid_grant" : "bad_verification_code");
                if (grant["refreshToken"] == null)
                    return OAuthError(DateTime.UtcNow > grant["expiresAt"]!.GetValue<DateTime>() ? "expired_token" : "authorization_pending");
                return Results.Json(new JsonObject
                {
                    ["token_type"] = "Bearer", ["scope"] = "openid", ["expires_in"] = 3600, ["access_token"] = NewToken(),
                    ["id_token"] = IdToken(Str(grant["sub"])!, Str(grant["name"])!, DateTimeOffset.UtcNow.AddHours(1)),
                    ["refresh_token"] = Str(grant["refreshToken"])
                });
            }
        });

        // Users (v1 login)
        app.MapGet("/users/profile", (HttpContext context) => Results.Json(Profile(Caller(context)!)));
        app.MapPut("/users/profile", async (HttpContext context) =>
        {
            var caller = Caller(context)!;
            var fullName = Str((await Body(context.Request))["fullName"]);
            lock (_lock)
                if (!string.IsNullOrWhiteSpace(fullName)) caller.Record["name"] = fullName;
            return Results.Json(Profile(caller));
        });
        app.MapPost("/users/logout", (HttpContext context) =>
        {
            lock (_lock) _revokedTokens.Add(Caller(context)!.Token);
            return Results.NoContent();
        });

        // Room servers, one per room instance
        app.MapGet("/roomservers", (HttpRequest request) =>
        {
            var tenant = Tenant(request);
            lock (_lock) return Page(List("roomservers").Where(s => InTenant(s, tenant)).Select(ServerView).ToList(), request);
        });
        app.MapPost("/roomservers/{action}", async (string action, HttpRequest request) =>
        {
            var roomInstanceId = Str((await Body(request))["roomInstanceId"]);
            lock (_lock)
            {
                if (List("roominstances").All(i => Str(i["id"]) != roomInstanceId))
                    return Error(404, "bridge-014-roomserverhosterror");
                var server = List("roomservers").FirstOrDefault(s => Str(s["roomInstanceId"]) == roomInstanceId);
                switch (action)
                {
                    case "getroomserverstatus" or "getroomserverhost":
                        break;
                    case "addroomserveritem":
                        server ??= Add("roomservers", new JsonObject
                            { ["roomInstanceId"] = roomInstanceId, ["activeUserCount"] = 0, ["tenantId"] = Tenant(request) });
                        break;
                    case "allocate":
                        if (server == null) return Error(404, "bridge-014-roomserverhosterror");
                        server["allocatedAt"] ??= DateTime.UtcNow;
                        break;
                    case "join" or "leave":
                        if (server == null || ServerStatus(server) != Running) return Error(409, "bridge-014-roomserverhosterror");
                        server["activeUserCount"] = Math.Max(0, (int)server["activeUserCount"]! + (action == "join" ? 1 : -1));
                        break;
                    default:
                        return Error(404);
                }
                return Results.Json(server == null
                    ? new JsonObject { ["roomInstanceId"] = roomInstanceId, ["status"] = Unknown, ["ports"] = new JsonArray() }
                    : ServerView(server));
            }
        });

        // xAPI, Moodle, analytics
        app.MapPost("/xapi/statements", async (HttpRequest request) =>
        {
            var statement = await Body(request);
            lock (_lock)
            {
                Add("xapistatements", statement);
                // An actor with a name makes its account known to the agent lookup.
                if (statement["actor"] is JsonObject { } actor && Str(actor["name"]) is { } name && actor["account"] is JsonObject account
                    && Agent(Str(account["name"]), Str(account["homePage"])) == null)
                    Add("xapiagents", new JsonObject { ["name"] = name, ["account"] = account.DeepClone() });
            }
            return Results.Json(new JsonArray(Str(statement["id"])));
        });
        app.MapGet("/xapi/agent", (string name, string homePage) =>
        {
            string decoded;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(homePage)); }
            catch (FormatException) { return Error(400); }
            lock (_lock)
            {
                var agent = Agent(name, decoded);
                if (agent == null) return Error(404);
                return Results.Json(new JsonObject
                {
                    ["name"] = new JsonArray(Str(agent["name"])), ["mbox"] = new JsonArray(), ["mbox_sha1sum"] = new JsonArray(),
                    ["openid"] = new JsonArray(), ["account"] = new JsonArray(agent["account"]!.DeepClone()), ["objectType"] = "Person"
                });
            }
        });
        app.MapGet("/moodle/displayname/{username}", (string username) =>
        {
            lock (_lock)
                return List("moodleusers").FirstOrDefault(u => Str(u["username"]) == username) is { } user
                    ? Results.Json(new JsonObject { ["name"] = Str(user["name"]) }) : Error(404);
        });
        app.MapPost("/moodle/assignment/grade", async (HttpRequest request) =>
        {
            var grade = await Body(request);
            lock (_lock)
            {
                if (List("moodleusers").All(u => Str(u["username"]) != Str(grade["username"]))) return Error(404);
                Add("moodlegrades", grade);
            }
            return Results.NoContent();
        });
        app.MapPost("/analytics/event", async (HttpRequest request) =>
        {
            var playerEvent = await Body(request);
            if (string.IsNullOrEmpty(Str(playerEvent["eventType"]))) return Error(400);
            Add("analyticsevents", playerEvent);
            return Results.NoContent();
        });

        // Plain collections: GET page, GET by id, POST, PUT (room instances), DELETE
        string? Store(string route) => route switch
        {
            "roomcontainers" or "roominstances" or "scenarios" or "tenants" or "activitylogs" or "checkins" => route,
            "userfiles" or "files" => "files",
            _ => null
        };
        app.MapGet("/{route}", (string route, HttpRequest request) =>
        {
            if (Store(route) is not { } store) return Error(404);
            var tenant = Tenant(request);
            lock (_lock)
            {
                // Other query values filter on equal fields, e.g. roominstances?roomContainerId=X.
                var filters = request.Query.Where(q => q.Key is not ("limit" or "continueToken")).ToList();
                return Page(List(store).Where(i => InTenant(i, tenant) && filters.All(f => Str(i[f.Key]) == f.Value.ToString())).ToList(), request);
            }
        });
        app.MapGet("/{route}/{id}", (string route, string id, HttpRequest request) =>
        {
            if (Store(route) is not { } store) return Error(404);
            var tenant = Tenant(request);
            lock (_lock) return List(store).FirstOrDefault(i => Str(i["id"]) == id && InTenant(i, tenant)) is { } item ? Results.Json(item) : Error(404);
        });
        app.MapPost("/{route}", async (string route, HttpContext context) =>
        {
            if (Store(route) is not ("roomcontainers" or "roominstances" or "scenarios" or "activitylogs" or "checkins") || Store(route) is not { } store)
                return Error(404);
            var item = await Body(context.Request);
            var caller = Caller(context)!;
            if (store is "roomcontainers" or "scenarios" && !caller.IsDevice
                && Array.IndexOf(RoleOrder, Role(caller, context.Request.Headers["x-tenant-id"].ToString())) < Array.IndexOf(RoleOrder, "Instructor"))
                return Error(403, "bridge-009-insufficientuserrole");
            if (store == "roominstances" && List("roomcontainers").All(c => Str(c["id"]) != Str(item["roomContainerId"])))
                return Error(404);
            item.Remove("id");
            item["tenantId"] = Tenant(context.Request);
            lock (_lock)
            {
                // A container gets a numeric PIN of the join screen's length, unique among the containers.
                while (store == "roomcontainers" && (item["roomPin"] == null || List(store).Any(c => Str(c["roomPin"]) == Str(item["roomPin"]))))
                    item["roomPin"] = RandomNumberGenerator.GetInt32(10000).ToString("D4");
                return Results.Json(Add(store, item), statusCode: 201);
            }
        });
        app.MapPut("/roominstances", async (HttpRequest request) =>
        {
            var update = await Body(request);
            lock (_lock)
            {
                if (List("roominstances").FirstOrDefault(i => Str(i["id"]) == Str(update["id"])) is not { } item) return Error(404);
                foreach (var (key, value) in update)
                    if (value != null) item[key] = value.DeepClone();
                return Results.Json(item);
            }
        });
        app.MapDelete("/{route}/{id}", (string route, string id, HttpRequest request) =>
        {
            if (Store(route) is not ("roomcontainers" or "roominstances") || Store(route) is not { } store) return Error(404);
            var tenant = Tenant(request);
            lock (_lock)
            {
                if (List(store).FirstOrDefault(i => Str(i["id"]) == id && InTenant(i, tenant)) is not { } item) return Error(404);
                List(store).Remove(item);
                if (store == "roomcontainers") List("roominstances").RemoveAll(i => Str(i["roomContainerId"]) == id);
                return Results.Json(item);
            }
        });

        // The stand-in's own routes
        app.MapPost("/stub/devices/approve", async (HttpRequest request) =>
        {
            var body = await Body(request);
            var code = Str(body["code"]) ?? "";
            body.Remove("code");
            return Approve(code, body) ? Results.NoContent() : Error(404);
        });
        app.MapPost("/stub/oidc/approve", async (HttpRequest request) =>
        {
            var body = await Body(request);
            return ApproveLogin(Str(body["userCode"]) ?? "", Str(body["name"])) ? Results.NoContent() : Error(404);
        });
        app.MapPost("/stub/{collection}", async (string collection, HttpRequest request) =>
        {
            var node = await JsonNode.ParseAsync(request.Body);
            var items = node is JsonArray array ? array.Select(i => i!.DeepClone().AsObject()).ToList() : new List<JsonObject> { node!.AsObject() };
            foreach (var item in items)
            {
                // A file given with its content is served by the stand-in itself.
                if (collection == "files" && Str(item["contentBase64"]) is { } content)
                {
                    var bytes = Convert.FromBase64String(content);
                    item.Remove("contentBase64");
                    item["id"] ??= Guid.NewGuid().ToString();
                    item["transferUrl"] = $"{Url}/stub/raw/{Str(item["id"])}";
                    item["sizeKilobytes"] = bytes.Length / 1000f;
                    item["isReadyForTransfer"] = true;
                    lock (_lock) _fileContents[Str(item["id"])!] = bytes;
                }
                Add(collection, item);
            }
            return Results.Json(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
        });
        app.MapGet("/stub/{collection}", (string collection) => Results.Json(new JsonArray(Items(collection).Select(i => (JsonNode)i).ToArray())));
        app.MapGet("/stub/raw/{id}", (string id) =>
        {
            lock (_lock) return _fileContents.TryGetValue(id, out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Error(404);
        });
    }

    private sealed record CallerInfo(bool IsDevice, string Token, JsonObject Record);

    /// <summary>The device of an X-Access-Token, or the user of a bearer id token; null when neither is valid.</summary>
    private CallerInfo? Caller(HttpContext context)
    {
        lock (_lock)
        {
            var deviceToken = context.Request.Headers["X-Access-Token"].ToString();
            if (deviceToken != "")
            {
                var device = List("devices").FirstOrDefault(d => Str(d["accessToken"]) == deviceToken);
                return device == null ? null : new CallerInfo(true, deviceToken, device);
            }

            var authorization = context.Request.Headers.Authorization.ToString();
            var token = authorization.StartsWith("Bearer ") ? authorization["Bearer ".Length..].Trim() : "";
            if (token == "" || _revokedTokens.Contains(token)) return null;
            // The id token is a JWT; its claims name the user. The signature is not checked.
            var claims = new JsonObject();
            var parts = token.Split('.');
            if (parts.Length == 3)
            {
                try
                {
                    var payload = parts[1].Replace('-', '+').Replace('_', '/');
                    claims = JsonNode.Parse(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')))!.AsObject();
                }
                catch (Exception e) when (e is FormatException or JsonException) { return null; }
                if (claims["exp"] is JsonValue exp && exp.TryGetValue(out long seconds) && DateTimeOffset.FromUnixTimeSeconds(seconds) < DateTimeOffset.UtcNow)
                    return null;
            }
            var userId = Str(claims["sub"]) ?? "user-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)))[..12].ToLowerInvariant();
            var user = List("users").FirstOrDefault(u => Str(u["id"]) == userId)
                       ?? Add("users", new JsonObject { ["id"] = userId, ["name"] = Str(claims["name"]) ?? "User", ["tenantRoles"] = new JsonObject() });
            return new CallerInfo(false, token, user);
        }
    }

    /// <summary>The tenant a header names; a device that names none is in its own organization.</summary>
    private string? Tenant(HttpRequest request) =>
        request.Headers["X-Organization-Id"].FirstOrDefault() ?? request.Headers["x-tenant-id"].FirstOrDefault()
        ?? (Caller(request.HttpContext) is { IsDevice: true } caller && Str(caller.Record["organizationId"]) is { Length: > 0 } organization
            ? organization : null);

    /// <summary>Items with no tenant are seen by every tenant.</summary>
    private static bool InTenant(JsonObject item, string? tenant) => Str(item["tenantId"]) is not { } itemTenant || itemTenant == tenant;

    private static IResult OAuthError(string error) => Results.Json(new JsonObject { ["error"] = error }, statusCode: 400);

    /// <summary>An unsigned JWT with the claims the v1 client and Caller read.</summary>
    public static string IdToken(string subject, string name, DateTimeOffset expires)
    {
        static string Part(JsonObject json) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToJsonString())).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return Part(new JsonObject { ["alg"] = "none", ["typ"] = "JWT" }) + "."
            + Part(new JsonObject { ["sub"] = subject, ["name"] = name, ["exp"] = expires.ToUnixTimeSeconds() }) + ".";
    }

    private string Role(CallerInfo caller, string tenantId) =>
        (caller.Record["tenantRoles"] as JsonObject)?[tenantId] is { } role ? Str(role)! : DefaultRole;

    private JsonObject Profile(CallerInfo caller)
    {
        lock (_lock)
        {
            var roles = new JsonObject();
            foreach (var tenantId in List("tenants").Select(t => Str(t["id"])!)) roles[tenantId] = Role(caller, tenantId);
            return new JsonObject
            {
                ["id"] = Str(caller.Record["id"]), ["createdAt"] = caller.Record["createdAt"]!.DeepClone(),
                ["name"] = Str(caller.Record["name"]), ["tenantRoles"] = roles
            };
        }
    }

    private static JsonObject DeviceView(JsonObject device)
    {
        var view = device.DeepClone().AsObject();
        view.Remove("accessToken");
        view.Remove("deviceId");
        return view;
    }

    private JsonObject? Agent(string? accountName, string? homePage) => List("xapiagents").FirstOrDefault(a =>
        a["account"] is JsonObject account && Str(account["name"]) == accountName && Str(account["homePage"]) == homePage);

    /// <summary>Unknown until allocated, then Queued, Starting and, once ServerStartMilliseconds have passed, Running.</summary>
    private int ServerStatus(JsonObject server)
    {
        if (server["allocatedAt"] is not { } allocatedAt) return Unknown;
        var elapsed = (DateTime.UtcNow - allocatedAt.GetValue<DateTime>()).TotalMilliseconds;
        return elapsed >= ServerStartMilliseconds ? Running : elapsed >= ServerStartMilliseconds / 2.0 ? Starting : Queued;
    }

    private JsonObject ServerView(JsonObject server)
    {
        var status = ServerStatus(server);
        var running = status == Running;
        return new JsonObject
        {
            ["id"] = Str(server["id"]), ["createdAt"] = server["createdAt"]!.DeepClone(), ["roomInstanceId"] = Str(server["roomInstanceId"]),
            ["status"] = status, ["activeUserCount"] = server["activeUserCount"]!.DeepClone(), ["ip"] = running ? ServerIp : null,
            ["ports"] = running
                ? new JsonArray(new JsonObject { ["number"] = GamePort, ["protocol"] = 1 }, new JsonObject { ["number"] = CrossRoomPort, ["protocol"] = 0 })
                : new JsonArray()
        };
    }

    /// <summary>limit 0 or less gives all items; the continueToken is the offset of the next page.</summary>
    private static IResult Page(List<JsonObject> items, HttpRequest request)
    {
        var limit = int.TryParse(request.Query["limit"], out var l) && l > 0 ? l : int.MaxValue;
        var offset = int.TryParse(request.Query["continueToken"], out var o) ? o : 0;
        var page = items.Skip(offset).Take(limit).Select(i => i.DeepClone()).ToArray();
        var next = offset + page.Length < items.Count ? (offset + page.Length).ToString() : null;
        return Results.Json(new JsonObject
            { ["continueToken"] = next, ["count"] = page.Length, ["totalCount"] = items.Count, ["items"] = new JsonArray(page) });
    }
}
