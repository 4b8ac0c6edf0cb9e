// Stand-in for the app's back-end service, which this machine cannot have: starting the server,
// the OAuth token endpoint and the sign-in check of every /api request.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;

namespace Backend;

/// <summary>A started back end: the web application, its data and the address it listens on.</summary>
public sealed class Server : IDisposable
{
    public WebApplication App { get; }
    public Store Store { get; }
    /// <summary>The bound address, e.g. "http://127.0.0.1:41234" when started on port 0.</summary>
    public string Address { get; }

    private Server(WebApplication app, Store store, string address)
    {
        App = app;
        Store = store;
        Address = address;
    }

    /// <summary>
    /// Starts the back end on <paramref name="url"/> (e.g. "http://127.0.0.1:0") with the data of
    /// <paramref name="seedPath"/> (default: seed.json beside this assembly) and returns once it
    /// listens. Its settings come from appsettings.json beside this assembly.
    /// </summary>
    public static Server Start(string url, string seedPath = null)
    {
        var folder = Path.GetDirectoryName(typeof(Server).Assembly.Location);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(Server).Assembly.GetName().Name,
            ContentRootPath = folder,
        });
        builder.WebHost.UseUrls(url);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });

        var store = Store.Load(seedPath ?? Path.Combine(folder, "seed.json"));
        var oauth = builder.Configuration.GetSection("OAuth");
        var settings = new OAuthSettings(
            oauth["ClientId"] ?? "Project Hours",
            oauth["ClientSecret"] ?? throw new InvalidOperationException("OAuth:ClientSecret is missing from appsettings.json."),
            TimeSpan.FromSeconds(oauth.GetValue("AccessTokenLifetimeSeconds", 3600)),
            TimeSpan.FromMinutes(oauth.GetValue("RefreshTokenLifetimeMinutes", 20160)));

        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            // One request at a time: the data is plain lists.
            await store.Gate.WaitAsync();
            try { await next(); }
            finally { store.Gate.Release(); }
        });
        app.Use((ctx, next) => SignIn(ctx, next, store));
        app.MapPost("/oauth/token", (HttpRequest request) => Token(request, store, settings));
        Api.Map(app, store);

        app.Start();
        var address = app.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>().Addresses.First();
        return new Server(app, store, address);
    }

    public void Dispose()
    {
        App.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)App).Dispose();
    }

    // ---- sign-in -------------------------------------------------------------------------

    private record OAuthSettings(string ClientId, string ClientSecret, TimeSpan AccessLifetime, TimeSpan RefreshLifetime);

    private static readonly string[] WithoutSecondFactor =
        { "/api/Login2", "/api/Login/VerifyTwoAuthCode", "/api/Login/VerifyTwoAuthCredential" };

    /// <summary>
    /// Every /api request except the trial sign-up needs a Bearer access token this server
    /// issued; its user is put in HttpContext.Items["User"]. A user with the second factor on
    /// must also send one of their second-factor tokens in the otpAuth header, except on the
    /// three sign-in routes. Refusals are 401 with a JSON string body.
    /// </summary>
    private static Task SignIn(HttpContext ctx, RequestDelegate next, Store store)
    {
        var path = ctx.Request.Path;
        if (!path.StartsWithSegments("/api") || path.StartsWithSegments("/api/TryOut"))
            return next(ctx);

        var header = ctx.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
        if (token == null || !store.AccessTokens.TryGetValue(token, out var issued) || issued.Expires < DateTime.UtcNow)
            return Results.Json("Unknown or expired access token.", statusCode: 401).ExecuteAsync(ctx);

        var user = store.Users.First(u => u.Id == issued.UserId);
        if (store.OrganisationOf(user).SubscriptionEnded)
            return Results.Json("The organisation's subscription has ended.", statusCode: 401).ExecuteAsync(ctx);

        if (user.TwoFactorEnabled && !WithoutSecondFactor.Any(p => path.StartsWithSegments(p)))
        {
            var otp = ctx.Request.Headers["otpAuth"].ToString();
            if (!store.TwoFactorTokens.TryGetValue(otp, out var owner) || owner != user.Id)
                return Results.Json("A valid second-factor token (otpAuth header) is required.", statusCode: 401).ExecuteAsync(ctx);
        }

        ctx.Items["User"] = user;
        return next(ctx);
    }

    /// <summary>
    /// POST /oauth/token with HTTP Basic client credentials: grant_type=password (username,
    /// password) or grant_type=refresh_token (refresh_token). Returns access_token,
    /// refresh_token, expires_in and token_type; an error is a JSON object {"error": …}.
    /// </summary>
    private static async Task<IResult> Token(HttpRequest request, Store store, OAuthSettings settings)
    {
        if (!ClientIsValid(request.Headers.Authorization.ToString(), settings))
            return Results.Json(new { error = "invalid_client" }, statusCode: 401);
        if (!request.HasFormContentType)
            return Results.Json(new { error = "invalid_request" }, statusCode: 400);

        var form = await request.ReadFormAsync();
        User user;
        string refreshToken;
        switch (form["grant_type"].ToString())
        {
            case "password":
                user = store.FindUserByEmail(form["username"]);
                if (user == null || user.Password != form["password"])
                    return Error("invalid_grant", "The user name or password is incorrect.");
                refreshToken = NewToken();
                store.RefreshTokens[refreshToken] = new IssuedToken(user.Id, DateTime.UtcNow + settings.RefreshLifetime);
                break;
            case "refresh_token":
                refreshToken = form["refresh_token"];
                if (refreshToken == null || !store.RefreshTokens.TryGetValue(refreshToken, out var issued) || issued.Expires < DateTime.UtcNow)
                    return Error("invalid_grant", "The refresh token is unknown or expired.");
                user = store.Users.First(u => u.Id == issued.UserId);
                break;
            default:
                return Error("unsupported_grant_type", "Use grant_type password or refresh_token.");
        }
        if (store.OrganisationOf(user).SubscriptionEnded)
        {
            store.RefreshTokens.Remove(refreshToken);
            return Error("invalid_grant", "The organisation's subscription has ended.");
        }

        var accessToken = NewToken();
        store.AccessTokens[accessToken] = new IssuedToken(user.Id, DateTime.UtcNow + settings.AccessLifetime);
        return Results.Json(new Dictionary<string, object>
        {
            ["access_token"] = accessToken,
            ["token_type"] = "bearer",
            ["expires_in"] = (int)settings.AccessLifetime.TotalSeconds,
            ["refresh_token"] = refreshToken,
        });

        static IResult Error(string error, string description) =>
            Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);
    }

    private static bool ClientIsValid(string header, OAuthSettings settings)
    {
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
            var colon = pair.IndexOf(':');
            return colon > 0 && pair[..colon] == settings.ClientId && pair[(colon + 1)..] == settings.ClientSecret;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>A random token that is safe in a URL path (the app puts the second-factor token in one).</summary>
    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>Ends the sessions of an organisation's users (after its subscription ended).</summary>
    public static void RevokeTokens(Store store, Guid organisationId)
    {
        var userIds = store.Users.Where(u => u.OrganisationId == organisationId).Select(u => u.Id).ToHashSet();
        foreach (var tokens in new[] { store.AccessTokens, store.RefreshTokens })
            foreach (var key in tokens.Where(t => userIds.Contains(t.Value.UserId)).Select(t => t.Key).ToList())
                tokens.Remove(key);
        foreach (var key in store.TwoFactorTokens.Where(t => userIds.Contains(t.Value)).Select(t => t.Key).ToList())
            store.TwoFactorTokens.Remove(key);
    }
}

/// <summary>An empty response with a status and a reason phrase (the app shows ReasonPhrase).</summary>
public sealed class ReasonResult(int status, string reason) : IResult
{
    public Task ExecuteAsync(HttpContext ctx)
    {
        ctx.Response.StatusCode = status;
        ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = reason;
        return Task.CompletedTask;
    }
}
