/*
 * Works like the main session endpoint, but for viewer licenses. Clients PUT a session under a key
 * to take one of ViewerQuantity slots, and keep it by repeating the PUT within five minutes. The
 * static dictionary and lock belong to this class alone, so viewer slots are counted apart from
 * main sessions. Admission is checked against the checker's ViewerStatus instead of Status. Every
 * action purges timed-out sessions first.
 */
using Common.LicenseService.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Common.LicenseService.Controllers
{
    [Route("api/ic/[controller]")]
    public class ViewerSessionController : Controller
    {
        /// <summary>
        /// This is the same five-minute window as the main sessions, but kept as a separate
        /// constant.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Because this static dictionary is separate from the main session dictionary, the same
        /// key can hold a viewer slot and a main slot at the same time.
        /// </summary>
        private static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        private static readonly object LockDictionary = new object();
        private readonly ILogger _sessionLogger;
        private readonly LicenseChecker _licenseChecker;

        /// <summary>
        /// The logger is typed by SessionController, so viewer messages are written under that
        /// controller's log category.
        /// </summary>
        public ViewerSessionController(IHostingEnvironment hostingEnvironment, ILogger<SessionController> sessionLogger, ILogger<LicenseChecker> licenseCheckerLogger)
        {
            _sessionLogger = sessionLogger;
            _licenseChecker = new LicenseChecker(licenseCheckerLogger, hostingEnvironment.WebRootPath);
        }

        private void RemoveInactiveSessions()
        {
            lock (LockDictionary)
            {
                // Expired entries are copied with ToList before removal, because the dictionary
                // cannot change while it is being enumerated. Each removal is logged with event id
                // 1005.
                var inactiveSessionList = Sessions.Where(kvp => DateTime.Now - kvp.Value.LastRequest > Timeout).ToList();
                foreach (var inactiveSession in inactiveSessionList)
                {
                    _sessionLogger.LogInformation(1005, inactiveSession.Key + " timed out. License is now available again.");
                    Sessions.Remove(inactiveSession.Key);
                }
            }
        }

        [HttpGet]
        public Dictionary<string, Session> Get()
        {
            RemoveInactiveSessions();
            lock (LockDictionary)
            {
                return Sessions;
            }
        }

        [HttpGet("{value}")]
        public Session Get(string value)
        {
            RemoveInactiveSessions();
            lock (LockDictionary)
            {
                // The indexer throws KeyNotFoundException when the key is absent or has just timed
                // out.
                return Sessions[value];
            }
        }

        [HttpPut("{value}")]
        public IActionResult Put(string value, [FromBody]Session session)
        {
            // Purging first lets a slot held by a client silent for over five minutes be reused by
            // this request.
            RemoveInactiveSessions();
            // license is valid
            if (_licenseChecker.ViewerStatus == LicenseStatus.Valid || _licenseChecker.ViewerStatus == LicenseStatus.ValidUntil)
            {
                lock (LockDictionary)
                {
                    // A known key keeps its slot. Its stored Session is replaced by the posted
                    // one, stamped with the current time.
                    if (Sessions.ContainsKey(value))
                    {
                        session.LastRequest = DateTime.Now;
                        Sessions[value] = session;
                        return Ok();
                    }

                    // Capacity comes from ViewerQuantity on the same LicenseDetails. With
                    // ViewerQuantity 0, even the first key is refused with ALL_LICENSES_USED.
                    if (Sessions.Count < _licenseChecker.LicenseDetails.ViewerQuantity)
                    {
                        session.LastRequest = DateTime.Now;
                        Sessions.Add(value, session);
                        _sessionLogger.LogInformation(1003, "Using viewer floating license for " + value);
                        return Ok();
                    }
                    else
                    {
                        _sessionLogger.LogInformation(4052, "All viewer floating licenses are in use");
                        return BadRequest(new { code = ResponseCodes.ALL_LICENSES_USED, message = "All viewer floating licenses are in use" });
                    }
                }
            }

            // license is invalid
            else
            {
                // Any ViewerStatus other than Valid or ValidUntil ends here. Only NoLicenseFound
                // and Expired get specific codes.
                if (_licenseChecker.ViewerStatus == LicenseStatus.NoLicenseFound)
                {
                    return BadRequest(new { code = ResponseCodes.LICENSE_NOT_FOUND, message = "License not found" });
                }
                else if (_licenseChecker.ViewerStatus == LicenseStatus.Expired)
                {
                    return BadRequest(new { code = ResponseCodes.LICENSE_EXPIRED, message = "License is expired" });
                }
                return BadRequest(new { code = ResponseCodes.LICENSE_INVALID, message = "License is not valid" });
            }
        }

        [HttpDelete("{value}")]
        public void Delete(string value)
        {
            RemoveInactiveSessions();
            lock (LockDictionary)
            {
                // An unknown or already purged key is ignored. Only a removal is logged.
                if (Sessions.ContainsKey(value))
                {
                    _sessionLogger.LogInformation(1005, value + " was freed. License is now available again.", value);
                    Sessions.Remove(value);
                }
            }
        }
    }
}
