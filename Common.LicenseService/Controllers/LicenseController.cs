/*
 * Exposes the license at api/ic/license over HTTP. GET returns the license details, the main and
 * viewer status, and a registration key computed for this machine. POST passes a license string to
 * the checker to save. DELETE asks the checker to remove the license.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Common.LicenseService.Data;
using Microsoft.Extensions.Logging;

namespace Common.LicenseService.Controllers
{
    [Route("api/ic/[controller]")]
    public class LicenseController : Controller
    {
        private readonly LicenseChecker _licenseChecker;
        private readonly IHostingEnvironment _hostingEnvironment;

        public LicenseController(IHostingEnvironment hostingEnvironment, ILogger<LicenseChecker> licenseCheckerLogger)
        {
            _hostingEnvironment = hostingEnvironment;
            string webRootPath = _hostingEnvironment.WebRootPath;
            // Each controller instance builds its own LicenseChecker from the web root path. All
            // reading and writing of the license goes through that object.
            _licenseChecker = new LicenseChecker(licenseCheckerLogger, webRootPath);
        }

        [HttpGet]
        public object Get()
        {
            return new
            {
                license = _licenseChecker.LicenseDetails,
                status = _licenseChecker.Status,
                viewerStatus = _licenseChecker.ViewerStatus,
                registrationKey = _licenseChecker.GetRegistrationKeyFromMachine(new System.Version(2, 0))
            };
        }

        [HttpPost]
        public void Post([FromBody]string value)
        {
            _licenseChecker.SaveLicense(value);
        }

        [HttpDelete]
        public void Delete()
        {
            _licenseChecker.DeleteLicense();
        }
    }
}
