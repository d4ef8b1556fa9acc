/*
 * Checks the API client's helpers and PelvirexService against a local PelvirexApiServer that each
 * test builds anew and points PelvirexAPI's static address, token, salt, key and IV at. Parallel
 * runs are turned off for the assembly because these tests and PhoneTests change the same static
 * values and Console.Out.
 */
using System;
using System.Threading.Tasks;
using dalvolia.Models;
using dalvolia.Services;
using PelvirexApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dalvolia.Tests
{
    /// <summary>
    /// The API client and its helpers, against the API server's stand-in on loopback.
    /// </summary>
    public class PelvirexApiTests : IDisposable
    {
        const string AppWebUrl = "https://appweb2.example";
        const string Method = "app/api/app/standard/v1/ServiceList";
        /// <summary>
        /// The server is a field initializer, and xUnit builds a new instance for each test, so
        /// every test gets a new port, token, salt, key and IV.
        /// </summary>
        readonly PelvirexApiServer server = new PelvirexApiServer();
        readonly app_standard_v1_ServiceList_RequestData request = new app_standard_v1_ServiceList_RequestData { TypeID = "SYS" };

        public PelvirexApiTests()
        {
            // This also undoes changes an earlier test made to the static ApiUrl, ApiUrl2 or
            // ApiSaltKey.
            server.PointApp();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// FreePort binds port 0 and then releases it, so a connection to this address will most
        /// likely be refused.
        /// </summary>
        static string Closed() => $"http://127.0.0.1:{PelvirexApiServer.FreePort()}";

        [Fact]
        public void CryptoHelpers()
        {
            // The 32-character key and 16-character IV give the 32 and 16 bytes that AES-256
            // needs. The text has non-ASCII characters and a space, so the round trip also checks
            // that they come back unchanged.
            const string key = "0123456789abcdef0123456789abcdef", iv = "fedcba9876543210", text = "{\"DeviceID\":\"會員 01\"}";
            var encrypted = PelvirexAPI.EncryptAES256_STD(text, key, iv);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, PelvirexAPI.DecryptAES256_STD(encrypted, key, iv));
            Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", PelvirexAPI.EncryptSHA512_X2("abc"));
            Assert.Equal("key", PelvirexAPI.Base64Decode("a2V5"));
            Assert.Throws<FormatException>(() => PelvirexAPI.Base64Decode("YOUR_API_KEY"));
            // The helper's Unix-seconds value may differ from the test's own clock by at most one
            // second.
            Assert.InRange(long.Parse(PelvirexAPI.GetTimestamp()) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 1);
        }

        [Fact]
        public async Task AppWebUrlIsTheTrimmedAppWebUrlRow()
        {
            Assert.Equal(AppWebUrl, await new AppClass().AsyncGetAppWebUrl());
            Assert.Equal(AppWebUrl, new AppClass().SyncGetAppWebUrl());
        }

        [Fact]
        public async Task SecondApiUrlAnswersWhenTheFirstDoesNot()
        {
            // Only the first address is refused here, so both calls must reach the row through
            // ApiUrl2.
            PelvirexAPI.ApiUrl = Closed();
            Assert.Equal(AppWebUrl, await new AppClass().AsyncGetAppWebUrl());
            Assert.Equal(AppWebUrl, new AppClass().SyncGetAppWebUrl());

            PelvirexAPI.ApiUrl2 = Closed();
            // Both addresses are refused here, so the call gives an empty string instead of
            // throwing.
            Assert.Equal("", await new AppClass().AsyncGetAppWebUrl());
        }

        [Fact]
        public async Task ServiceThrowsItsCodes()
        {
            var service = new PelvirexService();
            var none = await Assert.ThrowsAsync<Exception>(() => service.AsyncPelvirexService(PelvirexService.HttpMethod.POST, Closed(), Method, request));
            // A refused connection gives code 8000 and the full-width bar with nothing after it.
            Assert.Equal("8000｜", none.Message);

            var unknown = Assert.Throws<Exception>(() => service.SyncPelvirexService(PelvirexService.HttpMethod.POST, server.Url, Method, new app_standard_v1_ServiceList_RequestData { TypeID = "T001" }));
            Assert.Equal(PelvirexApiServer.UnknownType + "｜", unknown.Message);

            // A wrong salt changes the signature the client sends, so the server returns 9001
            // before it reads the TypeID.
            PelvirexAPI.ApiSaltKey = "wrong";
            var signature = await Assert.ThrowsAsync<Exception>(() => service.AsyncPelvirexService(PelvirexService.HttpMethod.POST, server.Url, Method, request));
            Assert.Equal(PelvirexApiServer.WrongSignature + "｜", signature.Message);
        }
    }
}
