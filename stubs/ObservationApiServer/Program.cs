// Stand-in for the Observation API server (shared/gaps/server-api.md lists what the client
// calls): ASP.NET Core minimal API over ServerState. Start it with
//   dotnet run --project stubs/ObservationApiServer -- --urls http://127.0.0.1:5080 [--seed file.json]
// or in-process with Program.Start(url, seedPath). Only API v4 is served, with Basic auth or a Bearer
// token from the OIDC stand-in under /identity (IdentityServer.cs).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NORVEVIA.ObservationApiV3.DataTransferObjects;

namespace ObservationApiServer
{
    public static class Program
    {
        public static readonly string DefaultSeedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var app = Start(Arg("--urls", "http://127.0.0.1:5080"), Arg("--seed", DefaultSeedPath));
            Console.WriteLine("Observation API stand-in listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>
        /// Starts the server on the given URL (port 0 picks a free port; read app.Urls) with a fresh
        /// state from the seed file. Its state is app.Services.GetRequiredService&lt;ServerState&gt;().
        /// </summary>
        public static WebApplication Start(string url, string seedPath = null)
        {
            var state = ServerState.Load(seedPath ?? DefaultSeedPath);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("ObservationApiServer", LogLevel.Information);
            builder.Services.AddSingleton(state);
            builder.Services.AddSingleton(new IdentityServer(state));
            var app = builder.Build();
            Map(app, state);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private const string UserKey = "user";

        private static void Map(WebApplication app, ServerState state)
        {
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ObservationApiServer");
            var identity = app.Services.GetRequiredService<IdentityServer>();

            // every call but /identity/...: the API key; data calls (v4/...): Basic auth or a Bearer token of a known, unblocked user
            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value ?? "";
                var status = Authorize(state, identity, ctx);
                if (status != 0)
                {
                    ctx.Response.StatusCode = status;
                }
                else
                {
                    await next();
                }
                log.LogInformation("{Method} {Path} {Status} (session {Session}, part {Part}/{Total})", ctx.Request.Method, path,
                    ctx.Response.StatusCode, ctx.Request.Headers["X-Session-Id"].ToString(), ctx.Request.Headers["X-Part-Index"].ToString(), ctx.Request.Headers["X-Total-Part-Count"].ToString());
            });

            identity.Map(app);
            app.MapGet("/isalive", () => Results.Ok());
            app.MapGet("/serviceinformation", () => Json(state, () => state.ServiceInformation));

            var v4 = app.MapGroup("/v4");
            v4.MapGet("/currentuser", (HttpContext c) => Json(state, () => new User { UserId = U(c).UserId, Username = U(c).Username }));

            v4.MapGet("/download", (HttpContext c) => Json(state, () => state.Download(U(c))));
            v4.MapGet("/propertytypes", (HttpContext c) => Json(state, () => state.Download(U(c)).PropertyTypes));
            v4.MapGet("/propertysets", (HttpContext c) => Json(state, () => state.Download(U(c)).PropertySets));
            v4.MapGet("/properties", (HttpContext c) => Json(state, () => state.Download(U(c)).Properties));
            v4.MapGet("/codetables", (HttpContext c) => Json(state, () => state.Download(U(c)).Codetables));
            v4.MapGet("/propertyvaluegroups", (HttpContext c) => Json(state, () => state.Download(U(c)).PropertyValueGroups));
            v4.MapGet("/locationowners", (HttpContext c) => Json(state, () => state.Download(U(c)).LocationOwners));
            v4.MapGet("/locations", (HttpContext c) => Json(state, () => state.Download(U(c)).Locations));
            v4.MapGet("/contextinformationheaders", (HttpContext c) => Json(state, () => state.Download(U(c)).ContextInformationHeaders));
            v4.MapGet("/contextinformations", (HttpContext c) => Json(state, () => state.Download(U(c)).ContextInformations));
            v4.MapGet("/trials", (HttpContext c) => Json(state, () => state.Download(U(c)).Trials));
            v4.MapGet("/sheets", (HttpContext c) => Json(state, () => state.Download(U(c)).Sheets));
            v4.MapGet("/items", (HttpContext c) => Json(state, () => state.Download(U(c)).Items));
            v4.MapGet("/photos", (HttpContext c) => Json(state, () => state.Download(U(c)).Photos));
            v4.MapGet("/photos/{photoId}", (HttpContext c, string photoId) =>
            {
                lock (state.Lock)
                {
                    return state.Download(U(c)).Photos.Any(p => p.PhotoId == photoId) && state.PhotoFiles.TryGetValue(photoId, out var b64)
                        ? Results.Bytes(Convert.FromBase64String(b64), "image/jpeg")
                        : Results.NotFound();
                }
            });

            v4.MapPost("/locationowners", (HttpContext c) => Post<PostLocationOwnersRequest>(state, c, r => state.AddLocationOwners(U(c), r.LocationOwners)));
            v4.MapPost("/locations", (HttpContext c) => Post<PostLocationsRequest>(state, c, r => state.AddLocations(U(c), r.Locations)));
            v4.MapPost("/propertyvaluegroups", (HttpContext c) => Post<PostPropertyValueGroupsRequest>(state, c, r => state.AddPropertyValueGroups(U(c), r.PropertyValueGroups)));
            v4.MapPost("/sheets", (HttpContext c) => Post<PostSheetsRequest>(state, c, r => state.AddSheets(U(c), r.Sheets)));
            v4.MapPost("/items", (HttpContext c) => Post<PostItemsRequest>(state, c, r => state.AddItems(U(c), r.Values)));
            v4.MapPost("/subitems", (HttpContext c) => Post<PostSubitemsRequest>(state, c, r => state.AddSubitems(U(c), r.Values)));
            v4.MapPost("/locationpropertyvalues", (HttpContext c) => Post<PostLocationPropertyValuesRequest>(state, c, r => state.SetLocationPropertyValues(U(c), r.Values)));
            v4.MapPost("/itempropertyvalues", (HttpContext c) => Post<PostItemPropertyValuesRequest>(state, c, r => state.SetItemPropertyValues(U(c), r.Values)));
            v4.MapPost("/itempropertyphotos", (HttpContext c) => Post<PostItemPropertyPhotosRequest>(state, c, r => state.AddPhoto(U(c), r)));

            v4.MapDelete("/sheets/{sheetId}", (HttpContext c, string sheetId) =>
            {
                lock (state.Lock)
                {
                    var sheet = state.FinishSheet(U(c), sheetId);
                    return sheet == null ? Results.NotFound() : Json(state, () => sheet);
                }
            });
        }

        private static ServerUser U(HttpContext c) => (ServerUser)c.Items[UserKey];

        /// <summary>0 when the request may go on, else 401 or 403.</summary>
        private static int Authorize(ServerState state, IdentityServer identity, HttpContext ctx)
        {
            if ((ctx.Request.Path.Value ?? "").StartsWith(IdentityServer.PathPrefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                return 0; // the identity server knows no API key
            }
            if (state.ApiKey != null && ctx.Request.Headers["X-Api-Key"].ToString() != state.ApiKey)
            {
                return StatusCodes.Status401Unauthorized;
            }
            if (!(ctx.Request.Path.Value ?? "").StartsWith("/v4/", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            var auth = ctx.Request.Headers["Authorization"].ToString();
            if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var bearer = identity.UserOfAccessToken(auth.Substring(7).Trim());
                if (bearer == null) return StatusCodes.Status401Unauthorized;
                if (bearer.Blocked) return StatusCodes.Status403Forbidden;
                ctx.Items[UserKey] = bearer;
                return 0;
            }
            if (!auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return StatusCodes.Status401Unauthorized;
            }
            string decoded;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); }
            catch (FormatException) { return StatusCodes.Status401Unauthorized; }
            var colon = decoded.IndexOf(':');
            if (colon < 0) return StatusCodes.Status401Unauthorized;
            ServerUser user;
            lock (state.Lock)
            {
                user = state.FindUser(decoded.Substring(0, colon), decoded.Substring(colon + 1));
            }
            if (user == null) return StatusCodes.Status401Unauthorized;
            if (user.Blocked) return StatusCodes.Status403Forbidden;
            ctx.Items[UserKey] = user;
            return 0;
        }

        private static IResult Json(ServerState state, Func<object> body)
        {
            lock (state.Lock)
            {
                return Results.Content(JsonConvert.SerializeObject(body(), ServerState.JsonSettings), "application/json", Encoding.UTF8);
            }
        }

        /// <summary>Reads the body as TRequest, hands it to handle and writes the answer (400 for a body it cannot read).</summary>
        private static async Task Post<TRequest>(ServerState state, HttpContext ctx, Func<TRequest, object> handle) where TRequest : class
        {
            await (await PostImpl(state, ctx, handle)).ExecuteAsync(ctx);
        }

        private static async Task<IResult> PostImpl<TRequest>(ServerState state, HttpContext ctx, Func<TRequest, object> handle) where TRequest : class
        {
            string text;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync();
            }
            TRequest request;
            try
            {
                request = JsonConvert.DeserializeObject<TRequest>(text, ServerState.JsonSettings);
            }
            catch (JsonException ex)
            {
                return Results.BadRequest(ex.Message);
            }
            if (request == null)
            {
                return Results.BadRequest("empty body");
            }
            return Json(state, () => handle(request));
        }
    }
}
