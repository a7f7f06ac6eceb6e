using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Common.LicenseService;
using Common.LicenseService.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Common.LicenseService.Tests
{
    // One class: its tests run one after another, so the controllers' static session lists are not shared at the same time.
    public class LicenseServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder and
        /// starts without a license file.
        /// </summary>
        private readonly string _webRoot = Directory.CreateTempSubdirectory().FullName;
        private readonly HttpClient _client;

        public LicenseServiceTests()
        {
            // The server uses the temporary folder as its web root, and Checker() is given the
            // same folder. A license saved through one is therefore read by the other.
            var builder = new WebHostBuilder().UseContentRoot(AppContext.BaseDirectory).UseWebRoot(_webRoot).UseStartup<Startup>();
            _client = new TestServer(builder).CreateClient();
        }

        /// <summary>
        /// The delete is recursive, so any license file saved during the test goes with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_webRoot, true);

        private LicenseChecker Checker() => new LicenseChecker(NullLogger<LicenseChecker>.Instance, _webRoot);

        /// <summary>
        /// Builds license JSON for the given key, years of validity and signature, with quantity 2
        /// for both the full and the viewer edition.
        /// </summary>
        private static string License(string registrationKey, int years, string signature) => JsonSerializer.Serialize(new LicenseDetails
        {
            LicenseId = "1", RegistrationKey = registrationKey, Quantity = 2, ViewerQuantity = 2, Signature = signature,
            ExpirationDate = DateTime.Now.AddYears(years), ViewerExpirationDate = DateTime.Now.AddYears(years),
        });

        /// <summary>
        /// The key is this machine's key for version 2.0, but the signature "AAAA" is not a valid
        /// one. The service therefore reports the license as Invalid, not NoLicenseFound.
        /// </summary>
        private string UnverifiedLicense() => License(Checker().GetRegistrationKeyFromMachine(new Version(2, 0)), 1, "AAAA");

        private async Task PostLicense(string license)
        {
            // The license text is serialized a second time, so the body is one JSON string that
            // holds the license JSON.
            var response = await _client.PostAsync("api/ic/license", new StringContent(JsonSerializer.Serialize(license), Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
        }

        private async Task<JsonElement> GetJson(string url) => JsonDocument.Parse(await _client.GetStringAsync(url)).RootElement;

        [Fact]
        public async Task Version_IsTheServiceAssemblyVersion()
        {
            Assert.Equal(typeof(Startup).Assembly.GetName().Version.ToString(), (await GetJson("api/ic/version")).GetString());
        }

        [Fact]
        public async Task License_WithoutFile_GivesNoLicenseFoundAndThisMachinesKey()
        {
            var license = await GetJson("api/ic/license");
            Assert.Equal((int)LicenseStatus.NoLicenseFound, license.GetProperty("status").GetInt32());
            Assert.Equal((int)LicenseStatus.NoLicenseFound, license.GetProperty("viewerStatus").GetInt32());
            // Even without a license file, the service reports this machine's registration key,
            // the same key the checker computes for version 2.0.
            Assert.Equal(Checker().GetRegistrationKeyFromMachine(new Version(2, 0)), license.GetProperty("registrationKey").GetString());
        }

        [Fact]
        public async Task License_SavedUnverified_IsInvalid_DeletedIsNotFound()
        {
            await PostLicense(UnverifiedLicense());
            var license = await GetJson("api/ic/license");
            Assert.Equal((int)LicenseStatus.Invalid, license.GetProperty("status").GetInt32());
            Assert.Equal((int)LicenseStatus.Invalid, license.GetProperty("viewerStatus").GetInt32());

            (await _client.DeleteAsync("api/ic/license")).EnsureSuccessStatusCode();
            // Deleting removes the saved file, so the status falls back to NoLicenseFound.
            Assert.Equal((int)LicenseStatus.NoLicenseFound, (await GetJson("api/ic/license")).GetProperty("status").GetInt32());
        }

        [Theory]
        [InlineData("session")]
        [InlineData("viewersession")]
        public async Task Session_IsRefusedWithoutValidLicense_ListedAndFreed(string controller)
        {
            // Tries to open session "x". Each refusal is a 400 response carrying its reason in
            // "code".
            async Task<int> Put()
            {
                var content = new StringContent("{\"userName\":\"u\",\"machineName\":\"m\",\"mode\":0}", Encoding.UTF8, "application/json");
                var response = await _client.PutAsync($"api/ic/{controller}/x", content);
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("code").GetInt32();
            }

            // The order of these steps matters: the first refusal has no license at all, and the
            // second has an unverified one.
            Assert.Equal(ResponseCodes.LICENSE_NOT_FOUND, await Put());
            await PostLicense(UnverifiedLicense());
            Assert.Equal(ResponseCodes.LICENSE_INVALID, await Put());

            // Refused sessions are never listed, and freeing a session that was never opened still
            // succeeds.
            Assert.Equal(0, (await GetJson($"api/ic/{controller}")).EnumerateObject().Count());
            (await _client.DeleteAsync($"api/ic/{controller}/x")).EnsureSuccessStatusCode();
        }

        [Fact]
        public void Checker_UnreadableLicense_IsInvalid()
        {
            // This saves text that is not JSON. A fresh checker that reads it reports Invalid for
            // both editions, not NoLicenseFound.
            Checker().SaveLicense("no licence");

            var checker = Checker();
            Assert.Equal(LicenseStatus.Invalid, checker.Status);
            Assert.Equal(LicenseStatus.Invalid, checker.ViewerStatus);
        }
    }
}
