// Stand-in for the vendor's auth and app servers (test use only). One Kestrel on 127.0.0.1:443
// serves every vendor host name; the data comes from data.json (or $SERVER_DATA), read on every
// request. Tokens, trusted-device secrets and registrations live in memory. Start it with start.sh.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

// Answers the app's login, token, trusted-device and data requests from the JSON data. Logins and
// refreshes sign a JWT with a key drawn at start and keep one refresh token per user, and Bearer
// checks the signature and expiry. Api wraps each app endpoint so it first finds the user and
// enterprise from the token and requires the enterprise's host to match the request. Accepted
// registrations are numbered from 1001 and listed at /stub/registrations.
var dir = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectDir").Value!;
var dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("SERVER_DATA") ?? Path.Combine(dir, "data.json"));
var translationsPath = Path.GetFullPath(Path.Combine(dir, "..", "..", "src", "translations.json"));
var cert = X509Certificate2.CreateFromPemFile(Path.Combine(dir, ".certs", "server.crt"), Path.Combine(dir, ".certs", "server.key"));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert)));
var app = builder.Build();

var key = RandomNumberGenerator.GetBytes(32);
var refreshTokens = new ConcurrentDictionary<int, string>();        // user id -> latest refresh token
var deviceSecrets = new ConcurrentDictionary<string, string>();     // "user/device" -> secret
var registrations = new List<JsonObject>();

JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataPath))!;
string? Str(JsonNode? n) => n is JsonValue ? n.ToString() : null;
int? Int(JsonNode? n) => int.TryParse(Str(n), out var i) ? i : null;
bool Flag(JsonNode u, string k) => Str(u[k]) == "true";
bool Eq(string? a, string? b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
IEnumerable<JsonNode> List(JsonNode d, string k) => d[k]?.AsArray().OfType<JsonNode>() ?? [];
JsonNode? User(JsonNode d, int? id) => List(d, "users").FirstOrDefault(u => id != null && Int(u["id"]) == id);
JsonNode? Ent(JsonNode d, int? id) => List(d, "enterprises").FirstOrDefault(e => id != null && Int(e["id"]) == id);
// An enterprise's own tree/appInit/images/languages win over the top-level defaults.
JsonNode? Get(JsonNode d, JsonNode e, string k) => e.AsObject().TryGetPropertyValue(k, out var v) ? v : d[k];
string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
async Task<JsonNode?> Body(HttpContext c) { try { return await JsonNode.ParseAsync(c.Request.Body); } catch (JsonException) { return null; } }
string B64(string s) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(s));
byte[] Sign(string s) => HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(s));
long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

// HS256 JWT with a fresh refresh token, which becomes the user's only accepted one.
string Jwt(JsonNode d, JsonNode u)
{
    var e = Ent(d, Int(u["enterpriseId"]));
    var refresh = NewSecret();
    refreshTokens[Int(u["id"])!.Value] = refresh;
    var payload = new JsonObject
    {
        ["jti"] = Str(u["id"]), ["refresh_token"] = refresh, ["exp"] = Now() + (Int(d["jwtLifetimeSeconds"]) ?? 600),
        ["enterprise"] = Str(e?["name"]), ["enterprise_id"] = Int(e?["id"]), ["username"] = Str(u["username"]),
        ["email"] = Str(u["email"]), ["accesspoint"] = Str(u["accesspoint"]),
    };
    var unsigned = B64("""{"alg":"HS256","typ":"JWT"}""") + "." + B64(payload.ToJsonString());
    return unsigned + "." + Base64Url.EncodeToString(Sign(unsigned));
}

// The payload of a valid, unexpired bearer token, else null.
JsonNode? Bearer(HttpContext c)
{
    var h = c.Request.Headers.Authorization.ToString();
    var p = h.StartsWith("Bearer ") ? h[7..].Split('.') : Array.Empty<string>();
    try
    {
        if (p.Length != 3 || !CryptographicOperations.FixedTimeEquals(Base64Url.DecodeFromChars(p[2]), Sign(p[0] + "." + p[1]))) return null;
        var payload = JsonNode.Parse(Base64Url.DecodeFromChars(p[1]));
        return long.TryParse(Str(payload?["exp"]), out var exp) && exp > Now() ? payload : null;
    }
    catch (FormatException) { return null; }
}

// "down": true in the data makes the app servers drop every connection, as an unreachable server.
app.Use(async (c, next) =>
{
    if (c.Request.Path.StartsWithSegments("/promise-api") && Str(Data()["down"]) == "true") { c.Abort(); return; }
    await next();
});
app.Use(async (c, next) => { await next(); Console.WriteLine($"HTTP {c.Request.Method} {c.Request.Host}{c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}"); });

// ---- Auth server ----
const string A = "/auth-api/api/v1/";

app.MapGet("/iosversion/api/v1/getappversion", () => Str(Data()["iosVersion"]) is { } v ? Results.Text(v) : Results.NotFound());

app.MapPost(A + "user/login", async (HttpContext c) =>
{
    var d = Data();
    var b = await Body(c);
    var password = Str(b?["account"]?["password"]);
    var email = Str(b?["account"]?["email"]);
    if (email == null)
    {
        var u = List(d, "users").FirstOrDefault(u => Str(u["password"]) == password
            && Eq(Str(b?["properties"]?["username"]), Str(u["username"]))
            && Eq(Str(b?["properties"]?["enterprise"]), Str(Ent(d, Int(u["enterpriseId"]))?["name"])));
        return u == null ? Results.Unauthorized() : Results.Json(new[] { Jwt(d, u) });
    }
    var known = (b?["knownenterpriseids"] as JsonArray)?.Select(Int).ToList() ?? [];
    var users = List(d, "users").Where(u => Eq(email, Str(u["email"])) && Str(u["password"]) == password && known.Contains(Int(u["enterpriseId"]))).ToList();
    if (users.Count == 0) return Results.Unauthorized();
    var result = new JsonObject();
    foreach (var u in users) result[Str(u["id"])!] = users.Count == 1 ? Jwt(d, u) : Str(Ent(d, Int(u["enterpriseId"]))?["name"]);
    return Results.Json(result);
});

app.MapPost(A + "user/token/get", async (HttpContext c) =>
{
    var d = Data();
    var b = await Body(c);
    var u = User(d, Int(b?["user_id"]));
    return u != null && Eq(Str(b?["email"]), Str(u["email"])) && Str(b?["password"]) == Str(u["password"])
        ? Results.Json(new[] { Jwt(d, u) }) : Results.Unauthorized();
});

app.MapPost(A + "user/token/refresh", async (HttpContext c) =>
{
    var d = Data();
    var b = await Body(c);
    var u = User(d, Int(b?["id"]));
    return u != null && !Flag(u, "refuseRefresh") && refreshTokens.TryGetValue(Int(u["id"])!.Value, out var t) && t == Str(b?["token"])
        ? Results.Json(new[] { Jwt(d, u) }) : Results.Unauthorized();
});

app.MapPost(A + "account/trusted/devices/add", async (HttpContext c) =>
{
    var d = Data();
    var token = Bearer(c);
    var b = await Body(c);
    var u = User(d, Int(token?["jti"]));
    if (u == null) return Results.Unauthorized();
    if (Int(b?["userId"]) != Int(u["id"]) || Str(b?["deviceId"]) is not { Length: > 0 } device || Flag(u, "refuseTrustedDevice")) return Results.StatusCode(403);
    var secret = deviceSecrets[$"{Int(u["id"])}/{device}"] = NewSecret();
    return Results.Json(new { secret });
});

app.MapPost(A + "account/trusted/devices/login", async (HttpContext c) =>
{
    var d = Data();
    var b = await Body(c);
    var u = User(d, Int(b?["userId"]));
    var k = $"{Int(b?["userId"])}/{Str(b?["deviceId"])}";
    if (u == null || Flag(u, "refuseTrustedDevice") || !deviceSecrets.TryGetValue(k, out var s) || s != Str(b?["secret"])) return Results.Unauthorized();
    var newSecret = deviceSecrets[k] = NewSecret();
    return Results.Json(new { newSecret, tokens = new[] { Jwt(d, u) } });
});

// ---- App servers: the Host header says which server; the bearer says which enterprise ----
const string P = "/promise-api/api/v1/";

app.MapGet(P + "config/getknownenterpriseids", (HttpContext c) =>
    Results.Json(List(Data(), "enterprises").Where(e => Eq(Str(e["host"]), c.Request.Host.Host)).Select(e => Int(e["id"]))));

// Maps an endpoint that needs a valid bearer of a user whose enterprise lives on the requested host.
void Api(string method, string path, Func<HttpContext, JsonNode, JsonNode, JsonNode, Task<IResult>> handler) =>
    app.MapMethods(P + path, [method], async (HttpContext c) =>
    {
        var d = Data();
        var token = Bearer(c);
        var u = User(d, Int(token?["jti"]));
        var e = Ent(d, Int(token?["enterprise_id"]));
        if (u == null || e == null) return Results.Unauthorized();
        if (!Eq(Str(e["host"]), c.Request.Host.Host)) return Results.StatusCode(403);
        return await handler(c, d, u, e);
    });

Api("GET", "app/getappinitobject", (c, d, u, e) =>
{
    if (Get(d, e, "appInit")?.DeepClone() is not JsonObject init) return Task.FromResult(Results.NoContent());
    init["userAccesspoint"] = Str(u["accesspoint"]);
    init["activeTreeVersion"] = Int(Get(d, e, "tree")?["version"]) ?? 0;
    return Task.FromResult(Results.Json(init));
});

foreach (var image in new[] { "getapplogoimage", "getappbackgroundimage", "getappsplashimage" })
    Api("GET", "app/" + image, (c, d, u, e) => Task.FromResult(
        Str(Get(d, e, "images")?[c.Request.Query["imageid"].ToString()]) is { } base64 ? Results.Text(base64) : Results.NotFound()));

Api("GET", "config/getapplanguages", (c, d, u, e) => Task.FromResult(Results.Json(Get(d, e, "languages"))));

Api("GET", "tree/getcurrenttree", (c, d, u, e) => Task.FromResult(Results.Json(Get(d, e, "tree"))));

DateTimeOffset? Time(JsonNode? n) => DateTimeOffset.TryParse(Str(n)?.Split('[')[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;

Api("POST", "app/registration/insert", async (c, d, u, e) =>
{
    var r = await Body(c) as JsonObject;
    var tree = Get(d, e, "tree");
    var path = Str(r?["path"]) ?? "";
    var ids = path.Split('/').Select(s => int.TryParse(s, out var i) ? i : (int?)null).ToList();
    var links = List(tree!, "linkNodes").Select(l => (Int(l["parentId"]), Int(l["childId"]))).ToHashSet();
    var validPath = ids[0] != null && ids[0] == Int(tree!["rootNodeId"]) && ids.Zip(ids.Skip(1)).All(links.Contains);
    var (start, end) = (Time(r?["startDateTime"]), Time(r?["endDateTime"]));
    var accesspoint = Str(u["accesspoint"]) ?? "";
    var status = !validPath || start == null || end == null || end < start ? "ERROR"
        : path == accesspoint || path.StartsWith(accesspoint + "/") ? "OK" : "NOT_ALLOWED";
    if (status != "OK") return Results.Json(new { id = 0, status });
    int id;
    lock (registrations)
    {
        id = 1001 + registrations.Count;
        registrations.Add(new JsonObject { ["id"] = id, ["userId"] = Int(u["id"]), ["enterpriseId"] = Int(e["id"]), ["host"] = c.Request.Host.Host, ["images"] = 0, ["registration"] = r });
    }
    Console.WriteLine($"REGISTRATION id={id} user={Int(u["id"])} enterprise={Int(e["id"])} path={path} start={Str(r!["startDateTime"])} end={Str(r["endDateTime"])} " +
        $"operatorTime={Str(r["operatorTime"])} comment={JsonSerializer.Serialize(Str(r["comment"]), new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })} treeVersion={Str(r["treeVersion"])} status={Str(r["status"])} corrector={Str(r["correctorId"])}");
    return Results.Json(new { id, status });
});

Api("POST", "registration/saveimages", async (c, d, u, e) =>
{
    var images = await Body(c) as JsonArray;
    var id = int.TryParse(c.Request.Query["registrationid"], out var i) ? i : 0;
    lock (registrations)
    {
        var r = registrations.FirstOrDefault(x => Int(x["id"]) == id && Int(x["enterpriseId"]) == Int(e["id"]));
        if (r == null || images == null) return Results.NotFound();
        r["images"] = Int(r["images"]) + images.Count;
    }
    Console.WriteLine($"IMAGES registration={id} count={images.Count}");
    return Results.Ok();
});

// ---- www.vendor.example: the app's own translations file ----
app.MapGet("/fileadmin/promise/App/Languages/translations.json", () =>
    File.Exists(translationsPath) ? Results.Text(File.ReadAllText(translationsPath), "application/json") : Results.NotFound());

// ---- Test hook: what the app has registered so far ----
app.MapGet("/stub/registrations", () => { lock (registrations) return Results.Json(new JsonArray(registrations.Select(r => r.DeepClone()).ToArray())); });

Console.WriteLine($"Vendor stand-in: data {dataPath}, translations {translationsPath}");
app.Run();
