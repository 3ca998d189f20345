// Stand-in for the Infralution licensing library's AuthenticatedLicense. The library can't be
// had. Only the licence provider stand-in (NodeStream) makes one, always with a refused status.

namespace Infralution.Licensing.WPF
{
    internal class AuthenticatedLicense
    {
        public AuthenticatedLicense(AuthenticatedLicenseStatus status)
        {
            Status = status;
        }

        public AuthenticatedLicenseStatus Status { get; }
    }
}
