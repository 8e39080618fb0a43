// Stand-in for the OIDC identity server the app signs in with (shared/gaps/server-api.md section 4),
// served by the same process under /identity, so authority = http://127.0.0.1:PORT/identity.
// Discovery, JWKS (an RSA key made at start), authorize, token (authorization_code with PKCE S256,
// refresh_token that hands out a new refresh token and spends the old one) and userinfo.
// Authorize is plain: there is no login page; it signs in at once the seeded user named by the
// standard `login_hint` parameter (a username), or else the first seeded user, and redirects
// straight to redirect_uri with code and state. The client (id, secret, redirect URIs) comes from
// the "oidc" section of seed.json. Access and refresh tokens are opaque and kept in memory; the
// Observation API accepts the access tokens as `Authorization: Bearer` (Program.Authorize).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace ObservationApiServer
{
    /// <summary>The "oidc" section of the seed: the one registered client.</summary>
    public class OidcClientSeed
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public List<string> RedirectUris { get; set; } = new List<string>();
        public int AccessTokenLifetimeSeconds { get; set; } = 3600;
    }

    public class IdentityServer
    {
        public const string PathPrefix = "/identity";
        public const string ApiScope = "observations_api";

        private record Grant(string UserId, string ClientId, string Scope, DateTime Expires);
        private record Code(Grant Grant, string RedirectUri, string Challenge, string Nonce);

        private readonly ServerState _state;
        private readonly RSA _key = RSA.Create(2048);
        private readonly string _kid = Guid.NewGuid().ToString("N");
        private readonly ConcurrentDictionary<string, Code> _codes = new ConcurrentDictionary<string, Code>();
        private readonly ConcurrentDictionary<string, Grant> _accessTokens = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> _refreshTokens = new ConcurrentDictionary<string, Grant>();

        public IdentityServer(ServerState state) => _state = state;

        private OidcClientSeed Client => _state.Oidc ?? new OidcClientSeed();

        /// <summary>The user of a live access token that carries the API scope, else null.</summary>
        public ServerUser UserOfAccessToken(string token)
        {
            if (token == null || !_accessTokens.TryGetValue(token, out var g) || g.Expires < DateTime.UtcNow || !HasScope(g.Scope, ApiScope))
            {
                return null;
            }
            lock (_state.Lock) return _state.Users.FirstOrDefault(u => u.UserId == g.UserId);
        }

        public void Map(WebApplication app)
        {
            var id = app.MapGroup(PathPrefix);
            id.MapGet("/.well-known/openid-configuration", (HttpContext c) =>
            {
                var a = Authority(c);
                return Results.Json(new Dictionary<string, object>
                {
                    ["issuer"] = a,
                    ["authorization_endpoint"] = a + "/connect/authorize",
                    ["token_endpoint"] = a + "/connect/token",
                    ["userinfo_endpoint"] = a + "/connect/userinfo",
                    ["jwks_uri"] = a + "/.well-known/jwks",
                    ["scopes_supported"] = new[] { "openid", "profile", "offline_access", ApiScope },
                    ["claims_supported"] = new[] { "sub", "name", "preferred_username" },
                    ["response_types_supported"] = new[] { "code" },
                    ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                    ["code_challenge_methods_supported"] = new[] { "S256" },
                    ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_post", "client_secret_basic" },
                });
            });
            id.MapGet("/.well-known/jwks", () =>
            {
                var p = _key.ExportParameters(false);
                return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _kid, n = B64(p.Modulus), e = B64(p.Exponent) } } });
            });
            id.MapGet("/connect/authorize", (Func<HttpContext, IResult>)Authorize);
            id.MapPost("/connect/token", (Func<HttpContext, Task<IResult>>)Token);
            id.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, (HttpContext c) =>
            {
                var auth = c.Request.Headers["Authorization"].ToString();
                var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
                if (token == null || !_accessTokens.TryGetValue(token, out var g) || g.Expires < DateTime.UtcNow)
                {
                    c.Response.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                    return Results.Unauthorized();
                }
                var user = FindUser(g.UserId);
                // OIDC ties name and preferred_username to the profile scope. This userinfo
                // returns them for any live access token, whatever scope was granted.
                return Results.Json(new { sub = user.UserId, name = user.Username, preferred_username = user.Username });
            });
        }

        private IResult Authorize(HttpContext c)
        {
            string Q(string name) => c.Request.Query[name].ToString();
            var redirectUri = Q("redirect_uri");
            // an unknown client or redirect target gets an error page, never a redirect
            if (Q("client_id") != Client.ClientId || !Client.RedirectUris.Contains(redirectUri))
            {
                return Results.BadRequest("unknown client_id or redirect_uri");
            }
            IResult Back(params (string Key, string Value)[] values)
            {
                var query = values.Append(("state", Q("state"))).Where(v => !string.IsNullOrEmpty(v.Item2))
                    .ToDictionary(v => v.Item1, v => (string)v.Item2);
                return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, query));
            }
            if (Q("response_type") != "code") return Back(("error", "unsupported_response_type"));
            if (!HasScope(Q("scope"), "openid")) return Back(("error", "invalid_scope"));
            if (Q("code_challenge_method") != "S256" || string.IsNullOrEmpty(Q("code_challenge"))) return Back(("error", "invalid_request"), ("error_description", "PKCE S256 required"));

            ServerUser user;
            lock (_state.Lock)
            {
                var hint = Q("login_hint");
                user = string.IsNullOrEmpty(hint) ? _state.Users.FirstOrDefault()
                    : _state.Users.FirstOrDefault(u => string.Equals(u.Username, hint, StringComparison.OrdinalIgnoreCase));
            }
            if (user == null || user.Blocked) return Back(("error", "access_denied"));

            var code = NewToken();
            _codes[code] = new Code(new Grant(user.UserId, Client.ClientId, Q("scope"), DateTime.UtcNow.AddMinutes(5)), redirectUri, Q("code_challenge"), Q("nonce"));
            return Back(("code", code));
        }

        private async Task<IResult> Token(HttpContext c)
        {
            var form = await c.Request.ReadFormAsync();
            string clientId = form["client_id"], secret = form["client_secret"];
            var basic = c.Request.Headers["Authorization"].ToString();
            if (basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6).Trim())).Split(':', 2);
                clientId = Uri.UnescapeDataString(pair[0]);
                secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : null;
            }
            if (clientId != Client.ClientId || secret != Client.ClientSecret)
            {
                return Results.Json(new { error = "invalid_client" }, statusCode: StatusCodes.Status401Unauthorized);
            }
            IResult Error(string error) => Results.Json(new { error }, statusCode: StatusCodes.Status400BadRequest);

            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    // a code is spent by its first use, right or wrong
                    if (!_codes.TryRemove(form["code"].ToString(), out var code) || code.Grant.Expires < DateTime.UtcNow
                        || code.Grant.ClientId != clientId || code.RedirectUri != form["redirect_uri"]
                        || B64(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != code.Challenge)
                    {
                        return Error("invalid_grant");
                    }
                    return Issue(c, code.Grant, code.Nonce, withIdToken: true);
                case "refresh_token":
                    // A refresh request's scope parameter is not read here, so the new tokens
                    // always keep the grant's original scope. OAuth 2.0 lets the client ask for a
                    // narrower scope on refresh.
                    if (!_refreshTokens.TryRemove(form["refresh_token"].ToString(), out var grant) || grant.ClientId != clientId || FindUser(grant.UserId)?.Blocked != false)
                    {
                        return Error("invalid_grant");
                    }
                    return Issue(c, grant, null, withIdToken: false);
                default:
                    return Error("unsupported_grant_type");
            }
        }

        /// <summary>A new access token, a new refresh token (with offline_access) and, at sign-in, an id_token.</summary>
        private IResult Issue(HttpContext c, Grant grant, string nonce, bool withIdToken)
        {
            var lifetime = Client.AccessTokenLifetimeSeconds;
            var access = NewToken();
            _accessTokens[access] = grant with { Expires = DateTime.UtcNow.AddSeconds(lifetime) };
            var body = new Dictionary<string, object> { ["access_token"] = access, ["token_type"] = "Bearer", ["expires_in"] = lifetime, ["scope"] = grant.Scope };
            if (HasScope(grant.Scope, "offline_access"))
            {
                var refresh = NewToken();
                _refreshTokens[refresh] = grant with { Expires = DateTime.MaxValue };
                body["refresh_token"] = refresh;
            }
            if (withIdToken)
            {
                var user = FindUser(grant.UserId);
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var atHash = SHA256.HashData(Encoding.ASCII.GetBytes(access));
                // OIDC defines auth_time as the moment the user authenticated. Here it is the time
                // of the token request, which is later than the authorize call that signed the
                // user in. The id_token's lifetime is a fixed 300 seconds.
                var claims = new Dictionary<string, object>
                {
                    ["iss"] = Authority(c), ["sub"] = user.UserId, ["aud"] = grant.ClientId, ["iat"] = now, ["nbf"] = now, ["exp"] = now + 300,
                    ["auth_time"] = now, ["name"] = user.Username, ["at_hash"] = B64(atHash.AsSpan(0, 16).ToArray()),
                };
                if (!string.IsNullOrEmpty(nonce)) claims["nonce"] = nonce;
                body["id_token"] = Jwt(claims);
            }
            return Results.Json(body);
        }

        /// <summary>A compact JWS signed RS256 with the key published in the JWKS.</summary>
        private string Jwt(Dictionary<string, object> claims)
        {
            var header = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = _kid }));
            var signingInput = header + "." + B64(JsonSerializer.SerializeToUtf8Bytes(claims));
            return signingInput + "." + B64(_key.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        private ServerUser FindUser(string userId)
        {
            lock (_state.Lock) return _state.Users.FirstOrDefault(u => u.UserId == userId);
        }

        private static string Authority(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}{PathPrefix}";

        private static bool HasScope(string scopes, string scope) => (scopes ?? "").Split(' ').Contains(scope);

        private static string NewToken() => B64(RandomNumberGenerator.GetBytes(32));

        private static string B64(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);
    }
}
