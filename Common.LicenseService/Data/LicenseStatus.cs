/*
 * Lists the possible results of a license check, from no license found to valid.
 */
namespace Common.LicenseService.Data;

public enum LicenseStatus
{
    NoLicenseFound,
    Invalid,
    InvalidActivationKey,
    Expired,
    ValidUntil,
    Valid
}
