/*
 * Declares four named license server response codes, numbered consecutively from 4000.
 */
namespace Telvatec.Syretia.Logic.LicenseChecker
{
    public enum LicenseServerResponseCodes
    {
        LicenseNotFound = 4000,
        LicenseInvalid = 4001,
        LicenseExpired = 4002,
        AllLicensesUsed = 4003
    }
}
