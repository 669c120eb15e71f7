/*
 * Sends a report to the server and asks for an upgrade offer on an existing transfer, each as one
 * JSON POST over a single shared HttpClient. Both calls pass their response through
 * EnsureSuccessAsync, so the caller gets either a parsed result or an exception.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace BririDor.Hardware.Windows.Transfer
{
    /// <summary>
    /// The BririDor server's transfer calls. A refused call throws HttpRequestException with the
    /// server's own message.
    /// </summary>
    internal sealed class BririDorApiClient
    {
        public const string DefaultBaseUrl = "https://api.briridor.hu/";

        /// <summary>
        /// Shared by every instance. When the 30-second timeout runs out, HttpClient throws
        /// TaskCanceledException, not HttpRequestException.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive reading, so the server's id, code
        /// and expiresAt fill TransferSession's properties.
        /// </summary>
        private static readonly JsonSerializerOptions Web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly string _baseUrl;

        public BririDorApiClient(string baseUrl)
        {
            // Trims all trailing slashes and adds exactly one, so a base given with or without a
            // final slash joins "transfers" the same way.
            _baseUrl = baseUrl.TrimEnd('/') + "/";
        }

        /// <summary>
        /// POST {base}transfers with the report; 201 {id, code, expiresAt}.
        /// </summary>
        public async Task<TransferSession> CreateSessionAsync(string json)
        {
            using (var response = await Http.PostAsync(_baseUrl + "transfers", new StringContent(json, Encoding.UTF8, "application/json")))
            {
                var body = await EnsureSuccessAsync(response);
                // A body of just "null" gives a null session here rather than an exception.
                return JsonSerializer.Deserialize<TransferSession>(body, Web);
            }
        }

        /// <summary>
        /// POST {base}transfers/{id}/upgrade {target}; 204.
        /// </summary>
        public async Task RequestUpgradeAsync(TransferSession session, string target)
        {
            var content = new StringContent(JsonSerializer.Serialize(new { target }, Web), Encoding.UTF8, "application/json");
            using (var response = await Http.PostAsync(_baseUrl + "transfers/" + Uri.EscapeDataString(session.Id) + "/upgrade", content))
                await EnsureSuccessAsync(response);
        }

        private sealed class ErrorBody
        {
            public string Error { get; set; }
        }

        private static async Task<string> EnsureSuccessAsync(HttpResponseMessage response)
        {
            // The body is read before the status check so a refused call still has the server's
            // error text.
            var body = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode) return body;

            string error = null;
            // A body that is not JSON, or has no error field, falls through to the generic message
            // with the numeric status code.
            try { error = JsonSerializer.Deserialize<ErrorBody>(body, Web)?.Error; }
            catch (JsonException) { }
            throw new HttpRequestException(error ?? "A szerver hibát jelzett (" + (int)response.StatusCode + ").", null, response.StatusCode);
        }
    }
}
