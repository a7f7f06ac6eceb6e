/*
 * Tracks the service's licence. On construction and after each save or delete, ReadLicense loads
 * the JSON file from the web root and verifies its RSA signature. It then requires the file's
 * registration key to match the one hashed from this machine's name, and only then rates the two
 * expiration dates into Status and ViewerStatus. A failing step stops the read with both statuses
 * equal. The static initializer also builds one self-signed TLS certificate.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Common.LicenseService.Data;
using Microsoft.Extensions.Logging;

namespace Common.LicenseService
{
    /// <summary>
    /// Reads the licence stored below the web root and tells its status.
    /// </summary>
    public class LicenseChecker
    {
        private const string LicenseFileName = "license.json";

        // The public key (PEM) that verifies a licence's signature is not in the sources; with this placeholder no licence verifies.
        private const string LicensePublicKey = "LICENSE_PUBLIC_KEY_PLACEHOLDER";

        /// <summary>
        /// Part of the hashed input, e.g. "2.0|PC01"; changing it changes the expected key of every
        /// machine.
        /// </summary>
        private static readonly Version KeyVersion = new Version(2, 0);
        /// <summary>
        /// Licences that end within 30 days report ValidUntil instead of Valid.
        /// </summary>
        private static readonly TimeSpan ExpiringPeriod = TimeSpan.FromDays(30);
        /// <summary>
        /// Web defaults read camelCase, case-insensitive property names, so "licenseId" in the file
        /// fills LicenseId.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly ILogger<LicenseChecker> _logger;
        private readonly string _licenseFilePath;

        public LicenseChecker(ILogger<LicenseChecker> logger, string webRootPath)
        {
            _logger = logger;
            _licenseFilePath = Path.Combine(webRootPath, LicenseFileName);
            ReadLicense();
        }

        /// <summary>
        /// The service's own TLS certificate, self-signed for this machine at start.
        /// </summary>
        public static X509Certificate2 ServerCertificate { get; } = CreateServerCertificate();

        public LicenseStatus Status { get; private set; }

        public LicenseStatus ViewerStatus { get; private set; }

        /// <summary>
        /// The stored licence, or null when there is none or it cannot be read.
        /// </summary>
        public LicenseDetails LicenseDetails { get; private set; }

        /// <summary>
        /// Gets the registration key of this machine in the form of the given key version.
        /// </summary>
        public string GetRegistrationKeyFromMachine(Version keyVersion)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(keyVersion + "|" + Environment.MachineName.ToUpperInvariant()));
            string key = Convert.ToHexString(hash, 0, 10);
            // Four groups of five from the 20 hex characters of the first 10 hash bytes, e.g.
            // 1A2B3-C4D5E-6F708-192A3.
            return string.Join("-", key.Substring(0, 5), key.Substring(5, 5), key.Substring(10, 5), key.Substring(15, 5));
        }

        public void SaveLicense(string value)
        {
            // The text is stored unchecked; whether it is a usable licence shows only in the
            // statuses set by the re-read.
            File.WriteAllText(_licenseFilePath, value);
            _logger.LogInformation("License saved");
            ReadLicense();
        }

        public void DeleteLicense()
        {
            // File.Delete does not throw when the file is already gone; the re-read then reports
            // NoLicenseFound.
            File.Delete(_licenseFilePath);
            _logger.LogInformation("License deleted");
            ReadLicense();
        }

        private void ReadLicense()
        {
            LicenseDetails = null;
            if (!File.Exists(_licenseFilePath))
            {
                Status = ViewerStatus = LicenseStatus.NoLicenseFound;
                return;
            }

            try
            {
                // Bad JSON, a literal null, a bad Base64 signature or an unusable key all throw
                // inside this try and end as Invalid.
                LicenseDetails = JsonSerializer.Deserialize<LicenseDetails>(File.ReadAllText(_licenseFilePath), JsonOptions);
                if (!VerifySignature(LicenseDetails))
                {
                    Status = ViewerStatus = LicenseStatus.Invalid;
                    return;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "License could not be read or verified");
                Status = ViewerStatus = LicenseStatus.Invalid;
                return;
            }

            // Compared ignoring case, so a key written in lowercase hex still matches.
            if (!string.Equals(LicenseDetails.RegistrationKey, GetRegistrationKeyFromMachine(KeyVersion), StringComparison.OrdinalIgnoreCase))
            {
                Status = ViewerStatus = LicenseStatus.InvalidActivationKey;
                return;
            }

            // The two products are judged apart, e.g. Status Valid with ViewerStatus Expired.
            Status = GetStatus(LicenseDetails.ExpirationDate);
            ViewerStatus = GetStatus(LicenseDetails.ViewerExpirationDate);
        }

        private static LicenseStatus GetStatus(DateTime expirationDate)
        {
            if (expirationDate < DateTime.Now)
            {
                return LicenseStatus.Expired;
            }

            // E.g. an expiry 10 days ahead gives ValidUntil, 40 days ahead gives Valid, yesterday
            // gives Expired.
            return expirationDate < DateTime.Now + ExpiringPeriod ? LicenseStatus.ValidUntil : LicenseStatus.Valid;
        }

        private static bool VerifySignature(LicenseDetails details)
        {
            // The signer must build the same text: fields joined by ";", dates in round-trip "O"
            // form, whose ending (Z, an offset or none) follows the date kind read from the JSON.
            string signedText = string.Join(";", details.LicenseId, details.RegistrationKey, details.ExpirationDate.ToString("O"), details.Quantity, details.ViewerExpirationDate.ToString("O"), details.ViewerQuantity);
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(LicensePublicKey);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(signedText), Convert.FromBase64String(details.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private static X509Certificate2 CreateServerCertificate()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                string hostName = Dns.GetHostName();
                var request = new CertificateRequest("CN=" + hostName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var subjectAlternativeNames = new SubjectAlternativeNameBuilder();
                subjectAlternativeNames.AddDnsName(hostName);
                // localhost is named too, so local clients connecting by that name see no name
                // mismatch.
                subjectAlternativeNames.AddDnsName("localhost");
                request.CertificateExtensions.Add(subjectAlternativeNames.Build());
                // Marked non-critical, so clients that do not know the extension may still accept
                // the certificate.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                // Validity starts a day back, so clients whose clocks run slightly behind still
                // see it as valid.
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5)))
                {
                    // The exported form keeps the private key usable for TLS on Windows too.
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }
}
