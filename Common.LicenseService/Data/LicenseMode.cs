namespace Common.LicenseService.Data
{
    /// <summary>
    /// License mode.
    /// </summary>
    public enum LicenseMode
    {
        /// <summary>
        /// Declaration order fixes the values: InfraConvert is 0, ICViewer is 1.
        /// </summary>
        InfraConvert,
        ICViewer,
    }
}
