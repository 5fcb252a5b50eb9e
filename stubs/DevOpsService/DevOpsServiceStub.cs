// Stand-in for the DevOps update server that DRANOZA.DevOps.Agents.JALLERIX calls (the
// "api/jallerix" endpoints). It serves the update files found in a folder on a local address
// (127.0.0.1): listing, obsolete check, download with an event id, events; its root answers the
// program's internet check (127's InternetConnectionHelper, setting InternetCheckUri).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRANOZA.DevOps.Common.API.Constants;
using DRANOZA.DevOps.Common.API.Helpers;
using DRANOZA.DevOps.Common.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace DevOpsService
{
    public class UpdateFile
    {
        public UpdateInfo Info { get; set; }

        public string Path { get; set; }
    }

    public class DevOpsServiceOptions
    {
        public string SubscriptionKey { get; set; } = "local";

        public List<UpdateFile> Updates { get; } = new List<UpdateFile>();

        /// <summary>
        /// The obsolete product versions, as Brand/Market/Version.
        /// </summary>
        public HashSet<string> ObsoleteVersions { get; } = new HashSet<string>();

        public ConcurrentQueue<UpdateEvent> Events { get; } = new ConcurrentQueue<UpdateEvent>();

        /// <summary>
        /// Reads the files under folder laid out as Brand/Market/Type/Version/file (Market updates:
        /// Version is the data version), and Brand/Market/obsolete.txt: the market's obsolete product
        /// versions, one a line.
        /// </summary>
        public void AddFolder(string folder)
        {
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                var parts = System.IO.Path.GetRelativePath(folder, file).Split(System.IO.Path.DirectorySeparatorChar);
                if (parts.Length == 3 && parts[2] == "obsolete.txt")
                {
                    ObsoleteVersions.UnionWith(File.ReadAllLines(file).Where(v => v.Trim() != "").Select(v => parts[0] + "/" + parts[1] + "/" + v.Trim()));
                }
                if (parts.Length != 5 || !Enum.TryParse(parts[2], out UpdateType type))
                {
                    continue;
                }

                var info = new UpdateInfo
                {
                    Id = Updates.Count + 1, Brand = parts[0], Market = parts[1], Type = type, FileName = parts[4],
                    DisplayName = parts[4], Size = (int)new FileInfo(file).Length, ReleaseDate = File.GetLastWriteTimeUtc(file),
                };
                if (type == UpdateType.Market)
                {
                    info.DataVersion = parts[3];
                }
                else
                {
                    info.Version = parts[3];
                }
                Updates.Add(new UpdateFile { Info = info, Path = file });
            }
        }
    }

    public static class DevOpsServiceStub
    {
        public static void Main(string[] args)
        {
            // args: [url] [update folder]; the address defaults to this machine.
            var url = args.FirstOrDefault(a => a.StartsWith("http")) ?? "http://127.0.0.1:5090";
            var options = new DevOpsServiceOptions();
            foreach (var folder in args.Where(a => !a.StartsWith("http")))
            {
                options.AddFolder(folder);
            }
            Create(url, options).Run();
        }

        public static WebApplication Create(string url, DevOpsServiceOptions options)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                if (context.Request.Path == "/" || context.Request.Headers["X-GN-Subscription-Key"] == options.SubscriptionKey)
                {
                    await next();
                    return;
                }
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync(ToJson(ApiResult.ErrorResult(401, "Invalid subscription key")));
            });

            app.MapGet("/", () => Results.Ok());

            app.MapGet("/api/jallerix/{brand}/{market}/{version}/updates/isobsolete",
                (string brand, string market, string version) => Reply(ApiResult.SuccessResult(options.ObsoleteVersions.Contains(brand + "/" + market + "/" + version))));

            app.MapGet("/api/jallerix/{brand}/{market}/{version}/updates/{type}/{dataVersion}",
                (string brand, string market, string version, UpdateType type, string dataVersion) =>
                    Reply(ApiResult.SuccessResult(Find(options, brand, market, version, type, dataVersion).Select(u => u.Info).ToList())));

            app.MapGet("/api/jallerix/{brand}/{market}/{version}/updates/download/{scheduleId}/{type}/{dataVersion}",
                (HttpContext context, string brand, string market, string version, int scheduleId, UpdateType type, string dataVersion) =>
                {
                    var update = Find(options, brand, market, version, type, dataVersion).FirstOrDefault(u => u.Info.Id == scheduleId);
                    if (update == null)
                    {
                        return Results.NotFound();
                    }
                    context.Response.Headers[SharedConsts.EventIdHeaderString] = Guid.NewGuid().ToString();
                    return Results.File(update.Path, "application/octet-stream", update.Info.FileName);
                });

            app.MapPost("/api/jallerix/{brand}/{market}/{version}/updates/events", async (HttpContext context) =>
            {
                using var reader = new StreamReader(context.Request.Body);
                var updateEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateEvent>(await reader.ReadToEndAsync());
                if (updateEvent == null || updateEvent.eventId == Guid.Empty)
                {
                    return Reply(ApiResult.ErrorResult(400, "No event id"));
                }
                options.Events.Enqueue(updateEvent);
                return Reply(ApiResult.SuccessResult(true));
            });

            return app;
        }

        /// <summary>
        /// Updates of the brand, market and type newer than the caller's version (Market: its data version).
        /// </summary>
        private static IEnumerable<UpdateFile> Find(DevOpsServiceOptions options, string brand, string market, string version, UpdateType type, string dataVersion)
        {
            return options.Updates.Where(u => u.Info.Brand == brand && u.Info.Market == market && u.Info.Type == type
                && (type == UpdateType.Market ? IsNewer(u.Info.DataVersion, dataVersion) : IsNewer(u.Info.Version, version)));
        }

        private static bool IsNewer(string offered, string current)
        {
            if (Version.TryParse(offered, out var a) && Version.TryParse(current, out var b))
            {
                return a > b;
            }
            return int.TryParse(offered, out var x) && int.TryParse(current, out var y) ? x > y : string.CompareOrdinal(offered, current) > 0;
        }

        private static string ToJson(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);

        private static IResult Reply(ApiResult result) => Results.Content(ToJson(result), "application/json");
    }
}
