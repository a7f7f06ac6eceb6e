/*
 * Error codes placed in the body of BadRequest responses from the session controllers, next to a
 * text message.
 */
namespace Common.LicenseService
{
    public static class ResponseCodes
    {
        public const int LICENSE_NOT_FOUND = 4000;
        public const int LICENSE_INVALID = 4001;
        public const int LICENSE_EXPIRED = 4002;
        public const int ALL_LICENSES_USED = 4003;
    }
}
