/*
 * Results of applying a license and its activation state; ApplyLicense returns the first through
 * an out parameter.
 */
namespace valderen.Dravonix.License
{
    public enum ApplyLicenseResult
    {
        Default,
        Success,
        Expired,
        ProductNotSupport,
        VerifyFailed,
        ApplyFailed,
        Duplicated
    }

    public enum LicenseActivateStatus
    {
        Default,
        Trial,
        Activated,
        NotValid
    }
}
