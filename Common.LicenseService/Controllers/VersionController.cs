/*
 * Returns the version of the executing service assembly for GET api/ic/version, serialized from
 * the Version object.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;

namespace Common.LicenseService.Controllers
{
    [Route("api/ic/[controller]")]
    public class VersionController : Controller
    {
        [HttpGet]
        public object Get()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
