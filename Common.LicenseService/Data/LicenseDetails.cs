using System;

namespace Common.LicenseService.Data
{
    /// <summary>
    /// Content of a licence file.
    /// </summary>
    public class LicenseDetails
    {
        public string LicenseId { get; set; }

        /// <summary>
        /// Activation key: the registration key of the machine the licence was issued for.
        /// </summary>
        public string RegistrationKey { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Number of floating licences.
        /// </summary>
        public int Quantity { get; set; }

        public DateTime ViewerExpirationDate { get; set; }

        /// <summary>
        /// Number of floating viewer licences.
        /// </summary>
        public int ViewerQuantity { get; set; }

        /// <summary>
        /// Base64 RSA SHA-256 signature of the other values (see LicenseChecker).
        /// </summary>
        public string Signature { get; set; }
    }
}
