/*
 * Integration tests that start the HTTP server in-process on loopback and drive BririDorApiClient
 * against it. They check session creation, upgrade requests, and how refusals surface as
 * HttpRequestException carrying the server's message and status.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BririDor.Hardware.Windows.Transfer;
using BririDor.Stubs.Api;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace BririDor.Hardware.Tests
{
    /// <summary>
    /// The client against the stand-in server on a free loopback port.
    /// </summary>
    public class TransferClientTests : IAsyncLifetime
    {
        private WebApplication _server;
        private BririDorApiClient _api;

        public async Task InitializeAsync()
        {
            // With port 0 the operating system picks a free port. The real address is known only
            // after StartAsync, so the client is built from Urls afterwards.
            _server = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await _server.StartAsync();
            _api = new BririDorApiClient(_server.Urls.First());
        }

        /// <summary>
        /// xUnit runs this after each test on its own instance, so every test gets a fresh server
        /// and no sessions carry over.
        /// </summary>
        public async Task DisposeAsync() => await _server.DisposeAsync();

        [Fact]
        public async Task CreatesASessionAndAcceptsAnUpgradeTarget()
        {
            var session = await _api.CreateSessionAsync("{\"system\":{\"model\":\"ThinkPad T14\"}}");

            Assert.Matches("^[0-9]{6}$", session.Code);
            Assert.False(session.IsExpired);
            // The expiry is expected 14 to 15 minutes ahead, which leaves a minute of slack for
            // the round trip.
            Assert.InRange(session.ExpiresAt - DateTimeOffset.Now, TimeSpan.FromMinutes(14), TimeSpan.FromMinutes(15));
            await _api.RequestUpgradeAsync(session, "memory");
        }

        [Fact]
        public async Task RefusalsCarryTheServersMessage()
        {
            var session = await _api.CreateSessionAsync("{}");

            // An unknown target yields 400, and the server's text becomes the exception message.
            var target = await Assert.ThrowsAsync<HttpRequestException>(() => _api.RequestUpgradeAsync(session, "floppy"));
            Assert.Equal("Ismeretlen bővítési cél: floppy.", target.Message);
            Assert.Equal(HttpStatusCode.BadRequest, target.StatusCode);

            // A session id the server never issued yields 404.
            var unknown = await Assert.ThrowsAsync<HttpRequestException>(() => _api.RequestUpgradeAsync(new TransferSession { Id = "nincs" }, "gpu"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);

            var empty = await Assert.ThrowsAsync<HttpRequestException>(() => _api.CreateSessionAsync(""));
            Assert.Equal("A jelentés üres vagy nem JSON.", empty.Message);
        }
    }
}
