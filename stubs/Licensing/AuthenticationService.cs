// Stand-in for the licence server's web service, the generated SOAP client
// Lantalix.IQMediaPlayer.licensing.AuthenticationService. The server can't be had. This
// stand-in always refuses: every registration fails with a message, and every event call fails
// as it does when the server can't be reached.

using System.Net;
using System.Web.Services.Protocols;

namespace Lantalix.IQMediaPlayer.licensing
{
    [System.Web.Services.WebServiceBinding(Name = "AuthenticationServiceSoap")]
    public class AuthenticationService : SoapHttpClientProtocol
    {
        public bool RegisterUser(string regKey, string email, string userName, string siteKey, string licenseName, string productKey, out string message)
        {
            message = "The licence server can't be reached: registration refused.";
            return false;
        }

        public string LogEvent(string licenseId, string product, string method, string value)
        {
            throw new WebException("The licence server can't be reached.", WebExceptionStatus.ConnectFailure);
        }
    }
}
