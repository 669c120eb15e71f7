// STAND-IN for the BririDor server, which can't be had here. It answers only the two calls
// the app makes (create a transfer, request an upgrade), keeps the reports in memory, and
// listens only on the loopback address it is given (--urls). It is not the real server.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace BririDor.Stubs.Api
{
    public static class StubServer
    {
        private static readonly string[] Targets = { "memory", "storage", "gpu", "cpu" };
        private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(15);

        private sealed class Transfer
        {
            public string Report, Code, Target;
            public DateTimeOffset ExpiresAt;
        }

        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
            foreach (var url in urls.Split(';'))
            {
                var host = new Uri(url).Host;
                if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
                    throw new ArgumentException("The stand-in listens on loopback only: " + url);
            }
            builder.WebHost.UseUrls(urls);

            var app = builder.Build();
            var transfers = new ConcurrentDictionary<string, Transfer>();

            app.MapPost("/transfers", async (HttpRequest request) =>
            {
                var report = await ReadJsonAsync(request);
                if (report == null) return Error(400, "A jelentés üres vagy nem JSON.");
                var id = Guid.NewGuid().ToString("N");
                var transfer = new Transfer
                {
                    Report = report,
                    Code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6"),
                    ExpiresAt = DateTimeOffset.UtcNow + Lifetime,
                };
                transfers[id] = transfer;
                return Results.Json(new { id, code = transfer.Code, expiresAt = transfer.ExpiresAt }, statusCode: 201);
            });

            app.MapPost("/transfers/{id}/upgrade", async (string id, HttpRequest request) =>
            {
                if (!transfers.TryGetValue(id, out var transfer)) return Error(404, "Nincs ilyen átvitel.");
                if (transfer.ExpiresAt <= DateTimeOffset.UtcNow) return Error(410, "Az átvitel lejárt.");
                var body = await ReadJsonAsync(request);
                string target = null;
                using (var doc = JsonDocument.Parse(body ?? "null"))
                    if (doc.RootElement.ValueKind == JsonValueKind.Object
                        && doc.RootElement.TryGetProperty("target", out var t) && t.ValueKind == JsonValueKind.String)
                        target = t.GetString();
                if (!Targets.Contains(target)) return Error(400, "Ismeretlen bővítési cél: " + (target ?? "nincs megadva") + ".");
                transfer.Target = target;
                return Results.NoContent();
            });

            return app;
        }

        /// <summary>
        /// The body when it is JSON, else null.
        /// </summary>
        private static async Task<string> ReadJsonAsync(HttpRequest request)
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            try { using (JsonDocument.Parse(body)) return body; }
            catch (JsonException) { return null; }
        }

        private static IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);
    }
}
