// Stand-in for the Infralution licensing library's licence provider base class, which the
// obfuscator renamed IQMP.NodeStream (base of IQMP.MenuInfo). The library can't be had. This
// stand-in always refuses: it holds no stored licence, refuses every key and never makes one.
// It is compiled into part 002, since its members use the program's internal
// AuthenticatedLicenseStatus.

using Infralution.Licensing.WPF;

namespace IQMP
{
    internal class NodeStream
    {
        public NodeStream(string licenceParameters, string licenceFile)
        {
        }

        public event ErrorHandler lastLine;

        // The hardware id the library locks a licence to.
        public virtual string RemoveCommand()
        {
            return null;
        }

        public virtual bool DeleteGroup(string value)
        {
            return false;
        }

        public virtual string DisconnectMemory()
        {
            return null;
        }

        public virtual void BatchBuildToolbar(string value)
        {
        }

        public void AddControl()
        {
        }

        // The stored licence: there is none.
        public AuthenticatedLicense EditMenu()
        {
            return null;
        }

        public void DisposeDialog(AuthenticatedLicense license)
        {
        }

        // Install or authenticate a key: every key is refused.
        public AuthenticatedLicense OrderPane(string key)
        {
            return new AuthenticatedLicense(AuthenticatedLicenseStatus.InvalidKey);
        }

        // Whether a licence is valid: never.
        public bool ReplaceStore(AuthenticatedLicense license)
        {
            return false;
        }

        // Store a licence: nothing is stored.
        public void TestReference(AuthenticatedLicense license)
        {
        }

        // The status of a licence, as text.
        public string RegisterXmlFile(AuthenticatedLicense license)
        {
            return license == null ? AuthenticatedLicenseStatus.Unvalidated.ToString() : license.Status.ToString();
        }
    }
}
