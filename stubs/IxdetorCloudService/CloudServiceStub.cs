// Stand-in for the cloud REST service (the "ixdetor/api" endpoints) that
// CyveZo.XPlatform.CloudAgentDesktop calls. It serves the token, time, store and patient
// endpoints from memory on a local address (127.0.0.1), so the cloud client runs without the
// real service. Users, stores and the subscription key come from its options.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace IxdetorCloudService
{
    public class CloudServiceOptions
    {
        public string SubscriptionKey { get; set; } = "local";

        public Dictionary<string, string> Users { get; } = new Dictionary<string, string>();

        public List<string> Stores { get; } = new List<string>();

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
    }

    public static class CloudServiceStub
    {
        public static void Main(string[] args)
        {
            // args: [url] [user:password ...]; the address defaults to this machine.
            var url = args.FirstOrDefault(a => a.StartsWith("http")) ?? "http://127.0.0.1:5080";
            var options = new CloudServiceOptions();
            foreach (var user in args.Where(a => !a.StartsWith("http") && a.Contains(':')))
            {
                options.Users[user.Substring(0, user.IndexOf(':'))] = user.Substring(user.IndexOf(':') + 1);
            }

            options.Stores.Add("Local store");
            Create(url, options).Run();
        }

        public static WebApplication Create(string url, CloudServiceOptions options)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var accessTokens = new ConcurrentDictionary<string, DateTimeOffset>();
            var refreshTokens = new ConcurrentDictionary<string, (string User, string Access)>();
            var patients = new ConcurrentDictionary<string, JsonObject>();

            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/ixdetor/api/dtsvc") || context.Request.Headers["X-GN-Subscription-Key"] == options.SubscriptionKey)
                {
                    await next();
                    return;
                }

                await Fail(context, StatusCodes.Status401Unauthorized, "Invalid subscription key");
            });

            app.MapGet("/ixdetor/api/dtsvc", () => Results.Json(DateTimeOffset.UtcNow));

            app.MapGet("/ixdetor/api/jallerix/token", (HttpContext context) =>
            {
                string user = null;
                var authorization = context.Request.Headers.Authorization.ToString();
                if (authorization.StartsWith("Basic "))
                {
                    var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(';', 2);
                    if (credentials.Length == 2 && options.Users.TryGetValue(credentials[0], out var password) && password == credentials[1])
                    {
                        user = credentials[0];
                    }
                }
                else if (refreshTokens.TryRemove(context.Request.Query["RefreshToken"].ToString(), out var refreshed))
                {
                    // A refresh replaces the token pair: the old access token is no longer valid.
                    user = refreshed.User;
                    accessTokens.TryRemove(refreshed.Access, out _);
                }

                if (user == null)
                {
                    return Error(StatusCodes.Status401Unauthorized, "UnAuthorized");
                }

                var access = Guid.NewGuid().ToString("N");
                var refresh = Guid.NewGuid().ToString("N");
                var expiry = DateTimeOffset.UtcNow.Add(options.TokenLifetime);
                accessTokens[access] = expiry;
                refreshTokens[refresh] = (user, access);
                return Results.Json(new { AccessToken = access, RefreshToken = refresh, ExpirationDate = expiry, Email = user, UserID = user });
            });

            app.MapGet("/ixdetor/api/store", (HttpContext context) => Authorized(context, accessTokens)
                ? Results.Json(new { Stores = options.Stores.Select((name, i) => new { StoreID = (i + 1).ToString(), StoreName = name, StoreNumber = (i + 1).ToString() }) })
                : Error(StatusCodes.Status401Unauthorized, "UnAuthorized"));

            app.MapPost("/ixdetor/api/patient", async (HttpContext context) =>
            {
                if (!Authorized(context, accessTokens))
                {
                    return Error(StatusCodes.Status401Unauthorized, "UnAuthorized");
                }

                var patient = JsonNode.Parse(await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
                if (patient == null)
                {
                    return Error(StatusCodes.Status400BadRequest, "Patient expected");
                }

                var id = Guid.NewGuid().ToString();
                patient["PatientID"] = id;
                patients[id] = patient;
                return Results.Text(patient.ToJsonString(), "application/json");
            });

            app.MapGet("/ixdetor/api/patient", (HttpContext context) =>
            {
                if (!Authorized(context, accessTokens))
                {
                    return Error(StatusCodes.Status401Unauthorized, "UnAuthorized");
                }

                return patients.TryGetValue(context.Request.Query["PatientID"].ToString(), out var patient)
                    ? Results.Text(patient.ToJsonString(), "application/json")
                    : Error(StatusCodes.Status404NotFound, "Patient not found");
            });

            return app;
        }

        /// <summary>
        /// A bearer token that this service issued, that no refresh has replaced and that has not expired.
        /// </summary>
        private static bool Authorized(HttpContext context, ConcurrentDictionary<string, DateTimeOffset> accessTokens)
        {
            var authorization = context.Request.Headers.Authorization.ToString();
            return authorization.StartsWith("Bearer ") && accessTokens.TryGetValue(authorization.Substring(7), out var expiry) && expiry > DateTimeOffset.UtcNow;
        }

        private static IResult Error(int statusCode, string message)
        {
            return Results.Json(new { StatusCode = statusCode, Message = message, Errors = new Dictionary<string, string> { { statusCode.ToString(), message } } }, statusCode: statusCode);
        }

        private static System.Threading.Tasks.Task Fail(HttpContext context, int statusCode, string message)
        {
            return Error(statusCode, message).ExecuteAsync(context);
        }
    }
}
