/*
 * Holds one client's session record. The session controllers overwrite LastRequest on each PUT and
 * use it to expire the session.
 */
using System;

namespace Common.LicenseService.Data
{
    public class Session
    {
        public DateTime LastRequest { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        public LicenseMode Mode { get; set; }
    }
}
